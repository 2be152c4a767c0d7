/*
 * Plays the video at url full screen on handheld devices and takes its preview data from
 * InteractiveObjectWithPreview. IsReady always returns true, and Stop and Pause do nothing, so
 * Dispose only adds the base Dispose.
 */
using UnityEngine;
using System;

public class InteractiveObjectVideo : InteractiveObjectWithPreview, IDisposable
{
    public InteractiveObjectVideo(string t, string u, string m) : base(t, u, m)
    {
    }

    public InteractiveObjectVideo(string t, string u, string m, int p) : base(t, u, m, p)
    {
		
	}

	public bool IsReady()
	{
		return true;
	}

	public void Play()
	{
        // Black fills the screen around the movie.
        Handheld.PlayFullScreenMovie(url, Color.black);
    }

    public void Stop()
	{
	}

	public void Pause()
	{
	}

	public void Clean()
	{
		Stop();
	}

	public new void Dispose()
	{
		base.Dispose();
		Clean();
		GC.SuppressFinalize(this);
	}
}
