/*
 * An element with a preview image, downloaded from its own address and freed in Dispose.
 */
using UnityEngine;
using System;

public class InteractiveObjectWithPreview : InteractiveObjectAttribut, IDisposable
{
    protected string previewUrl;
    private Texture2D preview;

    public InteractiveObjectWithPreview(string t, string u, string m) : base(t, u)
    {
        previewUrl = m;
    }

    public InteractiveObjectWithPreview(string t, string u, string m, int p) : base(t, u, p)
    {
        previewUrl = m;
    }

    public Texture2D Preview
    {
        get { return preview; }
    }

    public void LoadPreview()
    {
        // The download does not block; SetPreview keeps the texture only on success, so after an
        // error Preview stays null and the buttons show only their titles.
        BundleManager.Instance.Download(previewUrl, new BundleManager.DownloadPostProcess(SetPreview));
    }

    void SetPreview(WWW www)
    {
        if (www.error == null)
        {
            preview = www.texture;
        }
    }

    public void Dispose()
    {
        if (preview != null)
        {
            // The texture is destroyed and the field cleared, so a later LoadPreview downloads it
            // again.
            GameObject.Destroy(preview);
            preview = null;
        }
        GC.SuppressFinalize(this);
    }
}
