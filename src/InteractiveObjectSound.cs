/*
 * Fetches an audio clip through BundleManager and keeps both the clip and its WWW request until
 * they are released. Load starts the download, and SetTrack runs as its callback to fill Sound,
 * which stays null until then. Clean and Dispose free the same two objects and null them, so
 * calling either again does nothing.
 */
using UnityEngine;
using System;

public class InteractiveObjectSound : InteractiveObjectAttribut, IDisposable
{
    private AudioClip sound;
    private WWW cache;

    public InteractiveObjectSound(string t , string u) : base(t, u)
    {
    }

    public InteractiveObjectSound(string t, string u, int p) : base(t, u, p)
    {

	}

	public AudioClip Sound
	{
		get
		{
			return sound;
		}
	}

	public void Load()
	{
		BundleManager.Instance.DownloadAudioTrack(url, new BundleManager.DownloadPostProcessContent(SetTrack));
	}

	void SetTrack(WWW www, UnityEngine.Object clip)
	{
		try
		{
            // The request is kept so that it can be disposed together with the clip.
            cache = www;
			// A clip of another type throws here and is only logged.
			sound = (AudioClip)clip;
		}
		catch (Exception)
		{
			Debug.Log("Problem with sound " + url);
		}
	}

	public void Clean()
	{
		if (sound != null)
		{
			GameObject.Destroy(sound);
			sound = null;
		}
        if (cache != null)
        {
            cache.Dispose();
            cache = null;
        }
    }

	public void Dispose()
	{
        if (sound != null)
        {
            GameObject.Destroy(sound);
            sound = null;
        }
        if (cache != null)
        {
            cache.Dispose();
            cache = null;
        }
        GC.SuppressFinalize(this);
    }
}
