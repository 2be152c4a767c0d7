/*
 * Tells the web page that hosts the player when the 3D world starts and stops, and asks it to
 * open pages in a popup.
 */
using UnityEngine;

public class JavascriptHandler : MonoBehaviour
{
    private static JavascriptHandler myInstance;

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

    public static JavascriptHandler Instance
    {
        get { return myInstance; }
    }

    public static void Start3DWorld()
    {
        Application.ExternalCall("Start3DWorld");
    }

    public static void Stop3DWorld()
    {
        Application.ExternalCall("Stop3DWorld");
    }

    public static void OpenPopup(string url, string name)
    {
        Application.ExternalCall("OpenPopup", url, name);
    }
}
