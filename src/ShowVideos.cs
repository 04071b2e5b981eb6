/*
 * On Start, calls PopulateGameObject on the LoadAllURL component of the GameObject assigned to
 * LoadVideo.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public class ShowVideos : MonoBehaviour
{
    public GameObject LoadVideo;

    void Start()
    {
        LoadVideo.GetComponent<LoadAllURL>().PopulateGameObject();
    }

    // Update is called once per frame
    void Update()
    {

    }


    void GetDataRandom()
    {


    }
}
