/*
 * Fetches a random video ad as JSON, plays it into a RawImage on a canvas, and sends impression
 * and click requests to a tracking endpoint. ShowVideo starts playVideo, which waits on FetchVideo
 * and MakeVideoRequest to parse the response into a VideoResource and set videoIsLoaded. Only then
 * does it add a looping VideoPlayer, wait for preparation, show the game name and the canvas's
 * Frame child, and send an impression request. CheckStore opens the platform's store link and
 * sends a click request; it needs playVideo to have created videoPlayer and filled video first.
 */
using UnityEngine;
using UnityEngine.UI;


using System;
using System.Collections;

using GoogleMobileAds.Api;
using GoogleMobileAds.Common;
using Facebook.Unity;
using System.Collections.Generic;

using UnityEngine.Networking;
using UnityEngine.Video;


public class VideoInterstitialImplementation : MonoBehaviour
{
    private bool clickOnVideo = false;
    /// <summary>
    /// Set only by MakeVideoRequest; playVideo reads it after the fetch finishes to decide whether
    /// to play.
    /// </summary>
    private bool videoIsLoaded = false;
    private string name;

    private string storeURL;
    private string gameName;

    /// <summary>
    /// Queried by FetchVideo; the JSON it returns needs keys named like VideoResource's fields for
    /// JsonUtility to fill them.
    /// </summary>
    private string requestURL = "https://www.promo-videos.example/games/resource.php?type=video&select=random";
    /// <summary>
    /// Sent from playVideo once playback has begun; it differs from clickRequestURL only in the ic
    /// value.
    /// </summary>
    private string impressionURL = "https://sdk-ads.adtracker.example/item?ak=YOUR_API_KEY&av=V1&sv=1.0.0&it=ACTION&ic=IMPRESSION&di=YOUR_DEVICE_ID&ai=YOUR_APP_ID&t0=WINDOWAD&t1=TOPLEFT";
    /// <summary>
    /// Sent by CheckStore each time the store link is opened.
    /// </summary>
    private string clickRequestURL = "https://sdk-ads.adtracker.example/item?ak=YOUR_API_KEY&av=V1&sv=1.0.0&it=ACTION&ic=CLICK&di=YOUR_DEVICE_ID&ai=YOUR_APP_ID&t0=WINDOWAD&t1=TOPLEFT";
    private string type = "video";
    private string select = "random";

    private UnityEngine.Video.VideoPlayer videoPlayer;
    private UnityEngine.Video.VideoSource videoSource;

    public RawImage videoDisplay;
    public Canvas myCanvas;
    public Text text;
    /// <summary>
    /// Holds the ad parsed by the most recent successful fetch; a failed fetch leaves the previous
    /// value in place.
    /// </summary>
    VideoResource video;


    // Use this for initialization
    void Start()
    {
        Debug.Log("VideoInterstitial is executed...");

    }


    IEnumerator FetchVideo()
    {
        UnityWebRequest videoRequest = UnityWebRequest.Get(requestURL);
        // Yielding the nested coroutine makes this one, and so playVideo, wait until the request
        // has finished and videoIsLoaded is set.
        yield return StartCoroutine(MakeVideoRequest(videoRequest));
        Debug.Log("Coroutine video is loaded");
    }


    /// <summary>
	/// Show the video ad
	/// </summary>
	public void ShowVideo()
    {
        // Each call starts a new fetch, and playVideo adds a new VideoPlayer component rather than
        // reusing an earlier one.
        StartCoroutine(playVideo());
    }


    /// <summary>
    /// Only logs the outcome, and callers do not wait for it, so a failed tracking request does not
    /// affect playback or the store link.
    /// </summary>
    IEnumerator MakeImpressionRequest(UnityWebRequest request)
    {
        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
        }
        else
        {
            Debug.Log(request.downloadHandler.text);

        }
        request.Dispose();
    }

    IEnumerator MakeVideoRequest(UnityWebRequest request)
    {
        yield return request.SendWebRequest();

        if (request.isNetworkError || request.isHttpError)
        {
            Debug.Log(request.error);
            // Clearing the flag makes playVideo stop before it creates a player.
            videoIsLoaded = false;
        }
        else
        {
            Debug.Log(request.downloadHandler.text);
            String json = request.downloadHandler.text;
            // JsonUtility fills public fields whose names match JSON keys, such as s_resource_url;
            // keys missing from the JSON leave those fields null.
            video = CreateFromJSON(json);
            Debug.Log(video.GetResourceUrl());
            videoIsLoaded = true;
        }
        request.Dispose();
    }

    public void CheckStore()
    {

        Debug.Log(Application.platform);
        Debug.Log("Video is playing " + videoPlayer.isPlaying);
        // Clicks count only while the video is playing; otherwise the method does nothing.
        if (videoPlayer.isPlaying)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                storeURL = video.GetAndroidUrl();
            }

            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                storeURL = video.GetiOSUrl();
            }
            else
            {
                Debug.Log("It's something else!");
                // Platforms other than Android and iPhone, the editor included, fall back to the
                // Android store link.
                storeURL = video.GetAndroidUrl();
                Debug.Log(storeURL);
            }
            Application.OpenURL(storeURL);
            UnityWebRequest myWWW = UnityWebRequest.Get(clickRequestURL);
            StartCoroutine(MakeImpressionRequest(myWWW));
        }

    }

    VideoResource CreateFromJSON(string json)
    {
        return JsonUtility.FromJson<VideoResource>(json);
    }


    public IEnumerator playVideo()
    {

        yield return StartCoroutine(FetchVideo());
        // Stops without showing anything if the fetch failed or produced no VideoResource.
        if (!videoIsLoaded || video == null)
        {
            yield break;
        }

        //Add VideoPlayer to the GameObject
        videoPlayer = gameObject.AddComponent<VideoPlayer>();

        //Disable Play on Awake
        videoPlayer.playOnAwake = false;
        // Looping keeps isPlaying true, which CheckStore needs before it will open the store.
        videoPlayer.isLooping = true;

        // We want to play from url
        videoPlayer.source = VideoSource.Url;
        videoPlayer.url = video.GetResourceUrl();

        // Prepare runs asynchronously, so the loop below yields once per frame until the texture
        // is ready instead of blocking the main thread.
        videoPlayer.Prepare();
        // Wait until video is prepared
        while (!videoPlayer.isPrepared)
        {
            yield return null;
        }

        Debug.Log("Done Preparing Video");

        //Assign the Texture from Video to RawImage to be displayed
        videoDisplay.texture = videoPlayer.texture;


        gameName = video.GetName();
      
        text.text = gameName;

        // The canvas needs a direct child named Frame; it is shown only after the video is
        // prepared.
        myCanvas.transform.Find("Frame").gameObject.SetActive(true);

        //Play Video
        videoPlayer.Play();
        Debug.Log("Video is playing " + videoPlayer.isPlaying);
        // Play was just called, and an impression is sent only if the player already reports that
        // it is playing.
        if (videoPlayer.isPlaying)
        {
            UnityWebRequest myWWW = UnityWebRequest.Get(impressionURL);
            StartCoroutine(MakeImpressionRequest(myWWW));
        }
    }

}

/// <summary>
/// Serializable so that JsonUtility can populate it from the JSON that requestURL returns.
/// </summary>
[Serializable]
public class VideoResource
{
    public string s_name;
    public string s_resource_url;
    public string s_android_url;
    public string s_ios_url;

    public string GetName()
    {
        return s_name;
    }

    public string GetResourceUrl()
    {
        return s_resource_url;
    }

    public string GetAndroidUrl()
    {
        return s_android_url;
    }

    public string GetiOSUrl()
    {
        return s_ios_url;
    }
}
