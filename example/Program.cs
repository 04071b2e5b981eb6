// The host program: builds the scene objects as the scenes' inspectors would, runs frames, presses the buttons
// and prints what is shown. The platform comes from UNITY_PLATFORM, the server from UNITY_WEB_BASE.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Program
{
    public static void Main()
    {
        Console.WriteLine("== First scene ==");
        LoadAllURL loader = FirstScene();
        if (Shown(() => loader.videoPlayer, loader.name, loader.videoDisplay))
        {
            loader.CheckStore();
        }

        Console.WriteLine("== Later scene ==");
        LaterScene(loader.gameObject);
        // ShowVideos.Start runs on the first frame; a second lets its impression reach the server.
        RunUntil(() => false, 1);
        Shown(() => loader.videoPlayer, loader.name, loader.videoDisplay);

        Console.WriteLine("== Interstitial ==");
        VideoInterstitialImplementation interstitial = Interstitial();
        interstitial.ShowVideo();
        if (Shown(() => interstitial.gameObject.GetComponent<VideoPlayer>(), interstitial.text, interstitial.videoDisplay))
        {
            Console.WriteLine("Frame active: " + Frame(interstitial).activeSelf);
            interstitial.CheckStore();
        }
        RunUntil(() => false, 1);
    }

    /// A GameObject carrying a VideoPlayer and LoadAllURL, whose Awake starts the fetch.
    public static LoadAllURL FirstScene()
    {
        GameObject loaderObject = new GameObject("LoadAllURL");
        VideoPlayer player = loaderObject.AddComponent<VideoPlayer>();
        LoadAllURL loader = loaderObject.AddComponent<LoadAllURL>();
        loader.videoPlayer = player;
        loader.videoDisplay = Add<RawImage>("Video");
        loader.name = Add<Text>("Name");
        loader.currentLevel = Add<Text>("Level");
        return loader;
    }

    public static ShowVideos LaterScene(GameObject kept)
    {
        ShowVideos showVideos = Add<ShowVideos>("ShowVideos");
        showVideos.LoadVideo = kept;
        return showVideos;
    }

    /// A canvas with an inactive child named Frame, and the interstitial's display and name.
    public static VideoInterstitialImplementation Interstitial()
    {
        VideoInterstitialImplementation interstitial = Add<VideoInterstitialImplementation>("Interstitial");
        interstitial.myCanvas = Add<Canvas>("Canvas");
        GameObject frame = new GameObject("Frame");
        frame.transform.SetParent(interstitial.myCanvas.transform);
        frame.SetActive(false);
        interstitial.videoDisplay = Add<RawImage>("Video");
        interstitial.text = Add<Text>("Name");
        return interstitial;
    }

    public static GameObject Frame(VideoInterstitialImplementation interstitial)
    {
        return interstitial.myCanvas.transform.Find("Frame").gameObject;
    }

    /// Runs frames until the condition holds, for about the given seconds at most.
    public static bool RunUntil(Func<bool> condition, double seconds = 10)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
            {
                return false;
            }
            Engine.RunFrame();
            Thread.Sleep(10);
        }
        return true;
    }

    /// Waits for the player, which ShowVideo adds only once its fetch is in, to play, then prints what is shown.
    private static bool Shown(Func<VideoPlayer> findPlayer, Text name, RawImage display)
    {
        if (!RunUntil(() => findPlayer()?.isPlaying == true))
        {
            Console.WriteLine("Nothing played");
            return false;
        }
        VideoPlayer player = findPlayer();
        Console.WriteLine("Shown: " + name.text + ", playing " + player.url + ", RawImage shows the video: " + (display.texture == player.texture));
        return true;
    }

    private static T Add<T>(string name) where T : Component, new()
    {
        return new GameObject(name).AddComponent<T>();
    }
}
