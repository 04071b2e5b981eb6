// Stand-in for the video server and the ad tracker: serves video records from a JSON file and prints each
// reported hit; a null record is not found. Usage: Server PORT RECORDS.json (listens on 127.0.0.1).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

public static class VideoServer
{
    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]), args[1]);
        Console.WriteLine("Listening on 127.0.0.1:" + args[0]);
        Thread.Sleep(Timeout.Infinite);
    }

    /// Starts answering on a background thread; Stop the listener to end it.
    public static HttpListener Start(int port, string recordsFile)
    {
        JsonArray records = JsonNode.Parse(File.ReadAllText(recordsFile)).AsArray();
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() =>
        {
            while (Answer(listener, records))
            {
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    /// Answers the next request; false once the listener is stopped.
    private static bool Answer(HttpListener listener, JsonArray records)
    {
        HttpListenerContext context;
        try
        {
            context = listener.GetContext();
        }
        catch (Exception)
        {
            return false;
        }
        HttpListenerRequest request = context.Request;
        string body = null;
        if (request.Url.AbsolutePath == "/games/resource.php" && request.QueryString["type"] == "video" && records.Count > 0)
        {
            body = request.QueryString["select"] switch
            {
                "first" => records[0]?.ToJsonString(),
                "last" => records[records.Count - 1]?.ToJsonString(),
                "random" => records[Random.Shared.Next(records.Count)]?.ToJsonString(),
                _ => null
            };
        }
        else if (request.Url.AbsolutePath == "/item")
        {
            // The hit is recorded: IMPRESSION or CLICK, then the whole query.
            Console.WriteLine(request.QueryString["ic"] + " " + request.Url.Query);
            body = "OK";
        }
        context.Response.StatusCode = body == null ? 404 : 200;
        byte[] bytes = Encoding.UTF8.GetBytes(body ?? "Not found");
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
        return true;
    }
}
