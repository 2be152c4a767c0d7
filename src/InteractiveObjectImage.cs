/*
 * Downloads a texture through BundleManager and holds it next to the preview data kept by
 * InteractiveObjectWithPreview. LoadImage starts the fetch and SetImage, its callback, fills
 * Image. FreeImage releases only the texture, while Dispose also runs the base Dispose.
 */
using UnityEngine;
using System;

public class InteractiveObjectImage : InteractiveObjectWithPreview, IDisposable
{
    private Texture2D image;

    public InteractiveObjectImage(string t, string u, string m) : base(t, u, m)
    {
    }

    public InteractiveObjectImage(string t, string u, string m, int p) : base(t, u, m, p)
    {
		
	}

	public Texture2D Image
	{
		get
		{
			return image;
		}
	}

	public void LoadImage()
	{
		BundleManager.Instance.Download(url, new BundleManager.DownloadPostProcess(SetImage));
	}
	public void FreeImage()
	{
		if (image != null)
		{
			GameObject.Destroy(image);
			image = null;
		}
	}

	void SetImage(WWW www)
	{
		try
		{
			image = www.texture;
		}
		catch (Exception)
		{
			Debug.Log("Problem with image " + url);
		}
	}

	public new void Dispose()
	{
		base.Dispose();
		if (image != null)
		{
			GameObject.Destroy(image);
			image = null;
		}
		GC.SuppressFinalize(this);
	}
}
