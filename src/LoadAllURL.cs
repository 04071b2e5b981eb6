using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;

public class LoadAllURL : MonoBehaviour {
    /// Strings for the video resource URLs
    private string firstURL;
    private string lastURL; //url ".../last"
    private string[] URLs;

    /// Request counter
    private int URLRequestCounter;

    /// Store url according to platform
    private string storeURL;

    /// Check if the video is prepared
    private bool isPrepared;

    /// Whether PrepareVideos is running, so that a second PopulateGameObject doesn't start another
    private bool isPopulating;

    /// Video type
    private VideoResource video;

    /// Array of VideoResources
    private VideoResource[] JSONdata;

    /// Custom video type
    private VideoResource randomVideo;

    /// Array of videos
    private VideoPlayer[] videos;

    /// Video Source
    private VideoSource videoSource;

    /// Video player to populate
    public VideoPlayer videoPlayer;

    /* The video display for the player is a Raw Image type
     * instead of a Video type because we want to crop it for the
     * available display space. It looks better that way
     */

    /// The raw iamge where to display the video
    public RawImage videoDisplay;

    /// The name of the video
    public Text name;

    /// The scene counter to validate what level we're at in the scene scpecific manager
    /// Good habit for future developers and players-compatibility
    public Text currentLevel;
    public int sceneCounter = 1;

    /// <summary>
    /// The impression and click URLs differ only in the ic parameter (IMPRESSION vs CLICK).
    /// </summary>
    private string impressionURL = "https://sdk-ads.bidmotion.com/item?ak=YOUR_APP_KEY&av=V1&sv=1.0.0&it=ACTION&ic=IMPRESSION&di=YOUR_DEVICE_ID&ai=YOUR_APP_ID&t0=WINDOWAD&t1=TOPLEFT";
    private string clickRequestURL = "https://sdk-ads.bidmotion.com/item?ak=YOUR_APP_KEY&av=V1&sv=1.0.0&it=ACTION&ic=CLICK&di=YOUR_DEVICE_ID&ai=YOUR_APP_ID&t0=WINDOWAD&t1=TOPLEFT";

    void Awake()
    {
        // Don't destroy this game object when loading a new scene
        DontDestroyOnLoad(this);

        // URLs for the videos
        firstURL = "https://www.videoserver.example/games/resource.php?type=video&select=first";
        lastURL = "https://www.videoserver.example/games/resource.php?type=video&select=last";
        // The length of this array sets both the size of JSONdata and the count PrepareVideos
        // waits for. With two URLs, playback starts once both fetches have answered.
        URLs = new string[] { firstURL, lastURL };

        // Populate the array --> testing
        JSONdata = new VideoResource[URLs.Length];

        // Fetch the data from all URLs
        FetchVideos();

        // Start populating
        PopulateGameObject();
    }

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
    }

    public void FetchVideos()
    {
        foreach(string url in URLs)
        {
            UnityWebRequest u_req = UnityWebRequest.Get(url);

            Debug.Log("Getting " + url);

            StartCoroutine(MakeVideoRequest(u_req));
        }
    }

    /// <summary>
    /// The two requests run concurrently. A network or HTTP error is logged and counted, leaving its slot
    /// in JSONdata null.
    /// </summary>
    IEnumerator MakeVideoRequest(UnityWebRequest request)
    {
        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
            URLRequestCounter++;
        }
        else
        {
            // Just write to console to make sure quickly
            Debug.Log("JSON file: " + request.downloadHandler.text);

            /// Drill down to get to it
            string json = request.downloadHandler.text;

            // Create resources
            video = CreateFromJSON(json);

            // Test to print the URL of the video
            Debug.Log("URL of video " + video.GetResourceUrl());

            // Start with id
            JSONdata[URLRequestCounter] = video;

            // Increment request counter
            URLRequestCounter++;
        }
        request.Dispose();
    }

    IEnumerator MakeImpressionRequest(UnityWebRequest request)
    {
        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
        }
        else
        {
            // Just write to console to make sure quickly
            Debug.Log(request.downloadHandler.text);
        }
        request.Dispose();
    }

    /// <summary>
    /// JsonUtility expects a single top-level object whose fields match VideoResource's serialized
    /// fields. Unmatched fields keep their defaults.
    /// </summary>
    VideoResource CreateFromJSON(string json)
    {
        // Instance from JSON data
        return JsonUtility.FromJson<VideoResource>(json);
    }

    public void PopulateGameObject()
    {
        Debug.Log("Starting to populate...");

        // ShowVideos may call this while Awake's PrepareVideos still runs; one is enough
        if (isPopulating)
        {
            return;
        }
        isPopulating = true;

        // Fetch the video instance and display it on canvas
        StartCoroutine(PrepareVideos());
    }

    IEnumerator PrepareVideos()
    {
        // Every answer, failed or not, advances URLRequestCounter, so this loop holds the coroutine,
        // one frame per pass, until every URL in URLs has answered.
        while (URLRequestCounter < URLs.Length)
        {
            Debug.Log("No elements...");
            yield return null;
        }

        // Only the resources that came can play; with none, nothing does
        VideoResource[] fetched = Array.FindAll(JSONdata, resource => resource != null);
        if (fetched.Length == 0)
        {
            isPopulating = false;
            yield break;
        }

        // Grab a random video
        randomVideo = fetched.RandomItem();

        // Grab the game object's video player and call Play
        videoPlayer = gameObject.GetComponent<VideoPlayer>();

        // don't play at default
        videoPlayer.playOnAwake = false;
        // loop the .mp4
        videoPlayer.isLooping = true;

        // Not playing through clip, so that's null
        videoPlayer.source = VideoSource.Url;
        videoPlayer.url = randomVideo.GetResourceUrl();

        // Prepare
        videoPlayer.Prepare();

        // Wait for preparation
        while (!videoPlayer.isPrepared)
        {
            yield return null;
        }

        Debug.Log("Done Preparing Video");

        // Display the video on a texture
        videoDisplay.texture = videoPlayer.texture;

        // Play a video after preparation, must be in this callback
        videoPlayer.Play();

        // Set the name of the video / eventuallly the caption / description
        name.text = randomVideo.GetName();

        Debug.Log("---Just prepared " + randomVideo.GetName());

        // Send an impression request once the video plays
        if (videoPlayer.isPlaying)
        {
            UnityWebRequest u_req = UnityWebRequest.Get(impressionURL);
            StartCoroutine(MakeImpressionRequest(u_req));
        }
        isPopulating = false;
    }
	
    public void CheckStore()
    {
        // Log the platform
        Debug.Log(Application.platform);
        Debug.Log("Video is playing " + videoPlayer.isPlaying);

        // Check if the video is playing
        if (videoPlayer.isPlaying)
        {
            // Check platform to determine the URL to load
            if (Application.platform == RuntimePlatform.Android)
            {
                // Assign the Android store url
                storeURL = randomVideo.GetAndroidUrl();

            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // Assign the iOS store url
                storeURL = randomVideo.GetiOSUrl();
            }
            else // Everything else
            {
                // Editor and desktop builds fall back to the Android store link.
                Debug.Log("It's something else!");
                storeURL = randomVideo.GetAndroidUrl();
                Debug.Log(storeURL);
            }

            // Load the URL
            Application.OpenURL(storeURL);

            // Send a click request
            UnityWebRequest u_req = UnityWebRequest.Get(clickRequestURL);
            StartCoroutine(MakeImpressionRequest(u_req));

        }

    }
}
