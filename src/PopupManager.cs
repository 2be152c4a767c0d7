/*
 * The persistent popup holder of the login screen; DisconnectedFromServer destroys it.
 */
using UnityEngine;

public class PopupManager : MonoBehaviour
{
    private static PopupManager myInstance;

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

    public static PopupManager Instance
    {
        get { return myInstance; }
    }
}
