/*
 * The login screen. Until ConnectionManager calls SetLoginVariables it waits for the server.
 * Online it asks for a name and a password, or lets the user in as a guest; a login refused with
 * code 10 shows the avatar choice and logs in again with the chosen sex. Offline it shows the
 * avatar choice and enters the world without a server, unless the world was already entered
 * online, in which case the server is lost and the lost-connection screen is loaded.
 */
using UnityEngine;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

public class LoginInterface : MonoBehaviour
{
    public GUISkin skin;

    private static LoginInterface myInstance;
    private bool ready;
    private bool offline;
    private bool chooseAvatar;
    private string username = string.Empty;
    private string password = string.Empty;
    private string errorMessage = string.Empty;

    private void Awake()
    {
        myInstance = this;
    }

    public static LoginInterface Instance
    {
        get { return myInstance; }
    }

    public void SetLoginVariables(bool offlineMode)
    {
        if (offlineMode && ConnectionManager.nbConnexion > 0)
        {
            Application.LoadLevel("DisconnectedFromServer");
            return;
        }
        offline = offlineMode;
        chooseAvatar = offlineMode;
        ready = true;
    }

    public void SetErrorMessage(string message)
    {
        errorMessage = message;
    }

    public void AutoLoginFail()
    {
        errorMessage = string.Empty;
        chooseAvatar = true;
    }

    public void LoadArrivee()
    {
        Application.LoadLevel(ConnectionManager.startingRoom);
    }

    private void Login(string name, string pass, int sex)
    {
        SmartFox smartFox = ConnectionManager.Instance.GetSFSClient;
        if (smartFox == null || !smartFox.IsConnected)
        {
            return;
        }

        ISFSObject param = new SFSObject();
        if (sex >= 0)
        {
            param.PutByte("S", (byte)sex);
        }
        errorMessage = string.Empty;
        smartFox.Send(new LoginRequest(name, pass, ConnectionManager.zone, param));
    }

    private void ChooseAvatar(int sex)
    {
        chooseAvatar = offline;
        if (offline)
        {
            ConnectionManager.Instance.GetAvatarManager.SetSexe((byte)sex);
            LoadArrivee();
        }
        else
        {
            Login(username, password, sex);
        }
    }

    private void OnGUI()
    {
        GUI.skin = skin;

        Rect zone = new Rect((Screen.width - 360) * 0.5f, (Screen.height - 240) * 0.5f, 360, 240);
        GUI.Box(zone, string.Empty);
        GUILayout.BeginArea(new Rect(zone.x + 20, zone.y + 20, zone.width - 40, zone.height - 40));

        if (!ready)
        {
            GUILayout.Label("Connexion au serveur en cours...");
        }
        else if (chooseAvatar)
        {
            GUILayout.Label(offline ? "Mode hors ligne : choisissez votre avatar." : "Choisissez votre avatar.");
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Homme"))
            {
                ChooseAvatar(0);
            }
            if (GUILayout.Button("Femme"))
            {
                ChooseAvatar(1);
            }
            GUILayout.EndHorizontal();
        }
        else
        {
            GUILayout.Label("Nom d'utilisateur");
            username = GUILayout.TextField(username);
            GUILayout.Label("Mot de passe");
            password = GUILayout.PasswordField(password, '*');
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Connexion"))
            {
                Login(username, password, -1);
            }
            if (GUILayout.Button("Invité"))
            {
                Login(string.Empty, string.Empty, -1);
            }
            GUILayout.EndHorizontal();
        }

        GUILayout.Label(errorMessage);
        GUILayout.EndArea();
    }
}
