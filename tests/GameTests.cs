/*
 * Each test gets a fresh engine, a captured console and a VideoServer on its own loopback port
 * serving a "first" and a "last" record. The constructor clears state and starts the server, a
 * test builds scene objects through Program, runs frames until the expected lines appear in the
 * output, then checks the objects, and Dispose stops the server. Progress is read only from
 * printed lines: the server's IMPRESSION and CLICK hits, logged request errors and OpenURL calls.
 * A test that needs other records calls Serve again, which replaces the server and the base URL.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

// The engine stand-in holds static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game's scripts, joined as the example joins them, against the stand-in server on a free
/// loopback port. What the server records and what the store opens are read from the console.
/// </summary>
public class GameTests : IDisposable
{
    /// <summary>
    /// Takes everything written to the console: engine logs, OpenURL calls and the server thread's
    /// hit lines.
    /// </summary>
    private readonly StringWriter output = new StringWriter();
    private HttpListener server;

    public GameTests()
    {
        // Console.Out is process-wide, so the server's background thread writes here as well.
        Console.SetOut(output);
        // Engine's lists are static; without this, RunFrame would keep stepping the previous
        // test's objects and coroutines.
        Engine.Clear();
        Serve("[" + Record("first") + "," + Record("last") + "]");
    }

    public void Dispose()
    {
        server.Stop();
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
    }

    [Fact]
    public void LoadAllURLPlaysAServedRecordAndReportsAnImpression()
    {
        LoadAllURL loader = Program.FirstScene();

        // One IMPRESSION line from the server shows that the loader's fetch, playback and report
        // all happened.
        Assert.True(Program.RunUntil(() => Lines("IMPRESSION").Length == 1));
        Assert.True(loader.videoPlayer.isPlaying);
        // Either served record may be the one played, so only membership is checked.
        Assert.Contains(loader.name.text, new[] { "first", "last" });
        Assert.Equal(VideoUrl(loader.name.text), loader.videoPlayer.url);
        Assert.Same(loader.videoPlayer.texture, loader.videoDisplay.texture);
    }

    [Fact]
    public void LoadAllURLPlaysTheRecordThatCameWhenTheOtherFetchFails()
    {
        // A request that lands on the null record gets a 404, so only "first" can ever be shown.
        Serve("[" + Record("first") + ",null]");
        LoadAllURL loader = Program.FirstScene();

        Assert.True(Program.RunUntil(() => Lines("IMPRESSION").Length == 1));
        Assert.Equal("first", loader.name.text);
    }

    [Fact]
    public void ShowVideosPlaysTheKeptLoaderAgain()
    {
        LoadAllURL loader = Program.FirstScene();
        // A ShowVideos in the same scene starts while Awake's population still waits: still one video.
        Program.LaterScene(loader.gameObject);
        Assert.True(Program.RunUntil(() => Lines("IMPRESSION").Length == 1));
        // RunUntil returning false after about a second means no second impression arrived.
        Assert.False(Program.RunUntil(() => Lines("IMPRESSION").Length > 1, 1));

        Program.LaterScene(loader.gameObject);

        Assert.True(Program.RunUntil(() => Lines("IMPRESSION").Length == 2));
        Assert.Equal(VideoUrl(loader.name.text), loader.videoPlayer.url);
    }

    [Fact]
    public void InterstitialPlaysTheServedRecordAndShowsFrame()
    {
        VideoInterstitialImplementation interstitial = Program.Interstitial();

        interstitial.ShowVideo();

        Assert.True(Program.RunUntil(() => Lines("IMPRESSION").Length == 1));
        VideoPlayer player = interstitial.gameObject.GetComponent<VideoPlayer>();
        Assert.True(player.isPlaying);
        Assert.Equal(VideoUrl(interstitial.text.text), player.url);
        Assert.Same(player.texture, interstitial.videoDisplay.texture);
        Assert.True(Program.Frame(interstitial).activeSelf);
    }

    [Fact]
    public void OnHttpErrorsNothingPlaysNorIsReported()
    {
        // With no records, every resource request gets a 404, since the server answers only when
        // Count > 0.
        Serve("[]");
        LoadAllURL loader = Program.FirstScene();
        VideoInterstitialImplementation interstitial = Program.Interstitial();

        interstitial.ShowVideo();

        // LoadAllURL's two fetches and the interstitial's one.
        Assert.True(Program.RunUntil(() => Lines("HTTP/1.1 404").Length == 3));
        // Expected false: within a second neither playback nor an impression happened.
        Assert.False(Program.RunUntil(() => loader.videoPlayer.isPlaying || Output().Contains("IMPRESSION"), 1));
        Assert.Null(loader.name.text);
        Assert.Null(interstitial.gameObject.GetComponent<VideoPlayer>());
        Assert.False(Program.Frame(interstitial).activeSelf);
        // LoadAllURL no longer waits, so nothing more is logged.
        string logged = Output();
        Program.RunUntil(() => false, 0.1);
        Assert.Equal(logged, Output());
    }

    [Theory]
    [InlineData("Android", "android")]
    [InlineData("IPhonePlayer", "ios")]
    [InlineData(null, "android")]
    public void CheckStoreOpensThePlatformsStoreLinkOnlyWhilePlaying(string platform, string store)
    {
        // A null value removes the variable, so Application.platform falls back to LinuxPlayer,
        // and the data expects the android link then.
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", platform);
        LoadAllURL loader = Program.FirstScene();
        // Called before anything plays, so it must open nothing, which the empty OpenURL check
        // below confirms.
        loader.CheckStore();
        VideoInterstitialImplementation interstitial = Program.Interstitial();
        interstitial.ShowVideo();
        Assert.True(Program.RunUntil(() => Lines("IMPRESSION").Length == 2));
        Assert.Empty(Lines("OpenURL"));

        loader.CheckStore();
        interstitial.CheckStore();

        Assert.True(Program.RunUntil(() => Lines("CLICK").Length == 2));
        // The loader's link comes first because its CheckStore was called first, for example
        // "OpenURL android/first".
        Assert.Equal(new[] { "OpenURL " + store + "/" + loader.name.text, "OpenURL " + store + "/" + interstitial.text.text }, Lines("OpenURL"));
    }

    private static string Record(string name)
    {
        // The store links are "android/NAME" and "ios/NAME", so the opened URL names both platform
        // and record.
        return "{\"s_name\":\"" + name + "\",\"s_resource_url\":\"" + VideoUrl(name) + "\",\"s_android_url\":\"android/" + name + "\",\"s_ios_url\":\"ios/" + name + "\"}";
    }

    private static string VideoUrl(string name)
    {
        return "https://cdn.example/" + name + ".mp4";
    }

    /// Starts the stand-in server with these records on a free port, and points the game's requests at it.
    private void Serve(string records)
    {
        // Stopping the old listener makes its GetContext throw, which ends its answering thread.
        server?.Stop();
        string file = Path.GetTempFileName();
        File.WriteAllText(file, records);
        // Binding port 0 lets the system pick a free port, which is read and released for the
        // server to take.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = VideoServer.Start(port, file);
        // UnityWebRequest.Get swaps the scheme, host and port of each game URL for this base.
        Environment.SetEnvironmentVariable("UNITY_WEB_BASE", "http://127.0.0.1:" + port);
    }

    /// Console.Out writes under a lock on itself, from the server's thread too.
    private string Output()
    {
        lock (Console.Out)
        {
            return output.ToString();
        }
    }

    private string[] Lines(string linePrefix)
    {
        // The trailing space matches whole first words: a hit prints as "IMPRESSION
        // ?ic=IMPRESSION&…", so the prefix "IMPRESSION" finds it.
        return Output().Split('\n').Where(line => line.StartsWith(linePrefix + " ")).ToArray();
    }
}
