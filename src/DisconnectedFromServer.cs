/*
 * Shows a centred box telling the user that the server connection was lost and the page must be
 * refreshed. Start first destroys the persistent managers, ConnectionManager included, so nothing
 * keeps running or reconnecting behind the message.
 */
using UnityEngine;

public class DisconnectedFromServer : MonoBehaviour
{
    public GUISkin skin;
    public Font mobileFont;
    public Font webFont;

    public void Start()
    {
        skin.font = mobileFont;
        // DestroyImmediate removes each object within this frame instead of at the end of it,
        // before OnGUI first draws.
        if(BundleManager.Instance != null)
            DestroyImmediate(BundleManager.Instance.gameObject);
        if(ChatManager.Instance != null)
            DestroyImmediate(ChatManager.Instance.gameObject);
        if (JavascriptHandler.Instance != null)
            DestroyImmediate(JavascriptHandler.Instance.gameObject);
        if (LoginInterface.Instance != null)
            DestroyImmediate(LoginInterface.Instance.gameObject);
        if (InteractiveMenuManager.Instance != null)
            DestroyImmediate(InteractiveMenuManager.Instance.gameObject);
        if (PopupManager.Instance != null)
            DestroyImmediate(PopupManager.Instance.gameObject);
        if (ConnectionManager.Instance != null)
            DestroyImmediate(ConnectionManager.Instance.gameObject);
    }

    public void OnGUI()
    {
        GUI.skin = skin;

        float width = 500f;
        float height = 150f;

        // The box is centred and clamped at the left and top edges. For example, an 800×600 screen
        // gives x = 150 and y = 225, while a screen narrower than 500 gives x = 0.
        float x = (Screen.width - width) * 0.5f;
        if (x < 0)
        {
            x = 0;
        }
        float y = (Screen.height - height) * 0.5f;
        if (y < 0)
        {
            y = 0f;
        }

        Rect boundingArea = new Rect(x, y, width, height);

        GUI.Box(boundingArea, string.Empty);

        GUILayout.BeginArea(boundingArea);
        GUILayout.BeginVertical();
        // Flexible space on both axes centres the label inside the box.
        GUILayout.FlexibleSpace();
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();

        GUILayout.Label("Connexion au serveur perdue. Veuillez rafraichir la page.");
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.EndVertical();
        GUILayout.EndArea();
    }
}
