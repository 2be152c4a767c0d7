/*
 * Holds the avatar prefabs and the microphone textures, and downloads files for the other scripts.
 * One persistent instance survives scene loads. Each download runs in a coroutine and hands its
 * WWW to the callback, error or not; Reset stops the downloads still pending.
 */
using UnityEngine;
using System.Collections;

public class BundleManager : MonoBehaviour
{
    public delegate void DownloadPostProcess(WWW www);
    public delegate void DownloadPostProcessContent(WWW www, Object content);

    public Transform clientAvatarMalePrefab;
    public Transform clientAvatarFemalePrefab;
    public Transform remoteAvatarMalePrefab;
    public Transform remoteAvatarFemalePrefab;
    public Texture2D muteMicro;
    public Texture2D openedMicro;

    private static BundleManager myInstance;

    private void Awake()
    {
        if (myInstance == null)
        {
            myInstance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(this);
    }

    public static BundleManager Instance
    {
        get { return myInstance; }
    }

    public void Download(string url, DownloadPostProcess callback)
    {
        StartCoroutine(DownloadFile(url, callback));
    }

    public void DownloadAudioTrack(string url, DownloadPostProcessContent callback)
    {
        StartCoroutine(DownloadTrack(url, callback));
    }

    public void Reset()
    {
        StopAllCoroutines();
    }

    private IEnumerator DownloadFile(string url, DownloadPostProcess callback)
    {
        WWW www = new WWW(url);
        yield return www;

        if (callback != null)
        {
            callback(www);
        }
    }

    private IEnumerator DownloadTrack(string url, DownloadPostProcessContent callback)
    {
        WWW www = new WWW(url);
        yield return www;

        if (www.error != null)
        {
            Debug.Log("Problem with download " + url + " : " + www.error);
        }
        else if (callback != null)
        {
            callback(www, www.audioClip);
        }
    }
}
