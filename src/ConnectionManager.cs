/*
 * Keeps one persistent connection to the game server, sends its events to the avatar, chat, login
 * and extension managers, and shuts them down when the connection fails. Awake keeps the first
 * instance and sets the service addresses. Start then downloads a server file whose first two
 * lines give the host and port, and ComputeServerData either connects or falls back to offline
 * mode. FixedUpdate pumps the SmartFox client's queued events, so every callback below runs on the
 * Unity main thread. A lost connection leads to Reset, which disconnects, resets the other
 * managers, loads the login scene and starts the same server lookup again.
 */
using UnityEngine;
using Sfs2X;
using Sfs2X.Util;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using System;
using System.Collections;

public class ConnectionManager : MonoBehaviour {

    /// <summary>
    /// Backing field for Instance: the first instance to wake; any later copy destroys itself in
    /// Awake.
    /// </summary>
    private static ConnectionManager myInstance;

    /// <summary>
    /// These are static so other scripts can read the addresses without a reference. Awake and
    /// ComputeServerData fill them, and OfflineMode clears serverIP to null and serverPort to 0.
    /// </summary>
    public static string serverIP;
    public static string packageDir;
    public static string startingRoom;
    public static string zone = "Cathedrale";
    public static string postersURL;
    public static string adminDir;
    public static string baseURL;
    /// <summary>
    /// Counts loads of any scene other than LoginScreen; incremented in OnLevelWasLoaded.
    /// </summary>
    public static int nbConnexion = 0;

    /// <summary>
    /// Default port, replaced by the second line of the server file.
    /// </summary>
    public static int serverPort = 9933;
    private string ServersIpsFileAddress;

    /// <summary>
    /// Created lazily in ComputeServerData and set back to null whenever the connection is dropped,
    /// so each use has to allow for null.
    /// </summary>
    private SmartFox smartFox;
    private bool isDebug = false;

    private AvatarManager avatarManager;
    private CustomExtensionManager extensionManager;

    /// <summary>
    /// Name of the scene object whose transform becomes the local avatar's entry point after each
    /// non-login level load.
    /// </summary>
    private string spawnPointName = "SpawnPoint";

    private void Awake()
    {
        // A duplicate, such as a copy in a scene loaded again after Start marked the first one
        // DontDestroyOnLoad, destroys its own GameObject and returns before overwriting the shared
        // static fields.
        if (myInstance == null)
        {
            myInstance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        startingRoom = "Arrivee";
        // Editor runs use the development host and builds use the live host; both sets use the
        // same paths.
        if (Application.isEditor)
        {
            baseURL = "http://dev.virtual-visit.example/";
            packageDir = "http://dev.virtual-visit.example/unity/";
            adminDir = "http://dev.virtual-visit.example/world-services/";
            ServersIpsFileAddress = "http://dev.virtual-visit.example/data/server_ip.txt";
            postersURL = "http://dev.virtual-visit.example/data/posters-url.xml";
        }
        else
        {
            baseURL = "http://virtual-visit.example/";
            packageDir = "http://virtual-visit.example/unity/";
            adminDir = "http://virtual-visit.example/world-services/";
            ServersIpsFileAddress = "http://virtual-visit.example/data/server_ip.txt";
            postersURL = "http://virtual-visit.example/data/posters-url.xml";
        }
    }

    private void ComputeServerData(WWW www)
    {
        try
        {
            if (www != null && www.error == null)
            {
                string[] IPandPort = www.text.Split(new string[] { "\n", "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries);

                if (IPandPort.Length < 2) // On a pas recu les 2, on ouvre pas de socket
                    OfflineMode();
                else
                {
                    serverIP = IPandPort[0];
                    if (serverIP == "0.0.0.0")
                    {
                        OfflineMode();
                        return;
                    }
                    serverPort = int.Parse(IPandPort[1]);

                    // An existing client is reused; only the first successful read creates one.
                    if (smartFox == null)
                    {
                        smartFox = new SmartFox(isDebug);
                    }

                    // BlueBox lets the SmartFox client fall back to HTTP tunnelling when a direct
                    // socket cannot be opened.
                    smartFox.UseBlueBox = true;
                   
                    // Listeners must be attached before Connect, or the CONNECTION result would
                    // not reach OnConnection.
                    RegisterSFSSceneCallbacks();

                    if (!smartFox.IsConnected)
                    {
                        smartFox.Connect(serverIP, serverPort);
                    }
                }
            }
            else // fichier de config pas trouvé
                OfflineMode();
        }
        catch (Exception)
        {
            OfflineMode();
        }
    }

    /// <summary>
    /// Gives up on the server. It drops the client and its listeners, destroys the chat and
    /// JavaScript bridge objects, and calls SetLoginVariables with true, where a successful
    /// connection passes false.
    /// </summary>
    private void OfflineMode()
    {
        serverIP = null;
        serverPort = 0;
        if (smartFox != null)
        {
            smartFox.Disconnect();
            smartFox.RemoveAllEventListeners();
            smartFox = null;
        }

        if (ChatManager.Instance != null)
        {
            Destroy(ChatManager.Instance.gameObject);
        }

        if (JavascriptHandler.Instance != null)
        {
            Destroy(JavascriptHandler.Instance.gameObject);
        }

        LoginInterface.Instance.SetLoginVariables(true);
    }

    // Use this for initialization
    private void Start()
    {
        // runInBackground keeps events processed while the window lacks focus. DontDestroyOnLoad
        // lets the connection survive the LoadLevel calls made elsewhere.
        Application.runInBackground = true;
        DontDestroyOnLoad(this);

        if (avatarManager == null)
        {
            avatarManager = new AvatarManager();
        }

        // The TickCount query value makes each request URL different, so a cached copy of the
        // server file is not reused.
        BundleManager.Instance.Download(ServersIpsFileAddress + "?uid=" + Environment.TickCount, ComputeServerData);
    }

    private void FixedUpdate()
    {
        // ProcessEvents dispatches what the client has queued; without this call no listener
        // registered here would ever run.
        if (smartFox != null)
        {
            smartFox.ProcessEvents();
        }
    }

    #region register callback

    private void RegisterSFSSceneCallbacks()
    {
        if (smartFox != null)
        {
            smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
            smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
            // Socket errors and lost connections share one handler, so either one triggers a full
            // Reset.
            smartFox.AddEventListener(SFSEvent.SOCKET_ERROR, OnConnectionLost);
            smartFox.AddEventListener(SFSEvent.LOGIN, OnLogin);
            smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);    
            smartFox.AddEventListener(SFSEvent.LOGOUT, OnLogout);
            smartFox.AddEventListener(SFSEvent.ROOM_JOIN, OnJoinRoom);
            
            smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);

            smartFox.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);

            smartFox.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnJoinRoomError);

            smartFox.AddEventListener(SFSEvent.UDP_INIT, OnUdpInit);

            RegisterSFSUserInOut();
            if (isDebug)
            {
                smartFox.AddLogListener(LogLevel.DEBUG, OnDebugMessage);
            }
        }
    }

    /** NOT USED YET WITH SFS2X */
    public void OnUdpInit(BaseEvent evt)
    {

    }

    /// <summary>
    /// The user-exit listener has its own add and remove pair, so it can be switched apart from the
    /// other listeners.
    /// </summary>
    private void RegisterSFSUserInOut()
    {
        if (smartFox != null)
        {
            smartFox.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserLeaveRoom);
        }
    }

    private void UnregisterSFSUserInOut()
    {
        if (smartFox != null)
        {
            smartFox.RemoveEventListener(SFSEvent.USER_EXIT_ROOM, OnUserLeaveRoom);
        }
    }

    private void UnregisterSFSSceneCallbacks()
    {
        if (smartFox != null)
        {
            // RemoveAllEventListeners also drops the user-exit listener added by
            // RegisterSFSUserInOut.
            smartFox.RemoveAllEventListeners();
        }
    }

    #endregion

    #region Getters Setters

    public static ConnectionManager Instance
    {
        get
        {
            return myInstance;
        }
    }

    public SmartFox GetSFSClient
    {
        get
        {
            return smartFox;
        }
    }

    public CustomExtensionManager GetExtensionManager
    {
        get
        {
            return extensionManager;
        }
    }

    public string SpawnPointName
    {
        set
        {
            spawnPointName = value;
        }
        get
        {
            return spawnPointName;
        }
    }
    
    public AvatarManager GetAvatarManager
    {
        get
        {
            return avatarManager;
        }
    }
    #endregion

    /// <summary>
    /// Subscribed to the recorder's NewSample in OnLevelWasLoaded. It forwards each packet through
    /// the extension manager, which exists only after OnConnection succeeds.
    /// </summary>
    public void NewAudioSample(VoiceChatPacket p)
    {
        extensionManager.SendAudio(p);
    }

    /// <summary>
    /// Restarts capture on the device at index mic in the available list, or with no device when
    /// none are listed. It sets NetworkId to the local SmartFox user id.
    /// </summary>
    public void SettingUpMicro(int mic)
    {
        if(VoiceChatRecorder.Instance != null)
        {
            VoiceChatRecorder.Instance.StopRecording();
            if (VoiceChatRecorder.Instance.AvailableDevices != null && VoiceChatRecorder.Instance.AvailableDevices.Length > 0)
            {
                VoiceChatRecorder.Instance.Device = VoiceChatRecorder.Instance.AvailableDevices[mic];
            }
            else
            {
                VoiceChatRecorder.Instance.Device = null;
            }
            VoiceChatRecorder.Instance.NetworkId = smartFox.MySelf.Id;
            VoiceChatRecorder.Instance.StartRecording();
        }
    }
    
    private void OnLevelWasLoaded(int level)
    {
        // Returning to the login scene only stops the 3D world bridge; the avatar, voice and
        // parcours steps below run for every other scene.
        if (Application.loadedLevelName == "LoginScreen")
        {
            JavascriptHandler.Stop3DWorld();
            return;
        }
        
        nbConnexion++;

        object userLevel;
        // Voice capture starts only when the local user's "i" property holds an AuthorizationLevel
        // other than GUEST.
        if (smartFox != null && smartFox.MySelf.Properties.TryGetValue("i", out userLevel)
            && (AuthorizationLevel)userLevel != AuthorizationLevel.GUEST)
        {
            if (VoiceChatRecorder.Instance != null)
            {
                VoiceChatRecorder.Instance.StopRecording();
                if (VoiceChatRecorder.Instance.AvailableDevices != null && VoiceChatRecorder.Instance.AvailableDevices.Length > 0)
                {
                    VoiceChatRecorder.Instance.Device = VoiceChatRecorder.Instance.AvailableDevices[0];
                }
                else
                {
                    VoiceChatRecorder.Instance.Device = null;
                }
                VoiceChatRecorder.Instance.NetworkId = smartFox.MySelf.Id;
                // Removing the handler before adding it keeps exactly one subscription, however
                // many levels load.
                VoiceChatRecorder.Instance.NewSample -= NewAudioSample;
                VoiceChatRecorder.Instance.NewSample += NewAudioSample;
                VoiceChatRecorder.Instance.StartRecording();
            }
        }

        if(ParcoursManager.Instance != null)
        {
            ParcoursManager.Instance.Init();
        }

        // The loaded scene must contain an object named spawnPointName, because its transform is
        // read without a null check.
        avatarManager.MyAvatarEnterRoom(GameObject.Find(spawnPointName).transform);

        JavascriptHandler.Start3DWorld();
    }

	#region Event callback methods

    public void OnExtensionResponse(BaseEvent evt)
    {
        extensionManager.OnExtensionResponse(evt);
    }

    #endregion


    public void OnUserVariablesUpdate(BaseEvent evt)
    {
        User user = (User)evt.Params["user"];
        ArrayList changedVars = (ArrayList)evt.Params["changedVars"];

        // Variable "m" carries the microphone state. For the local user it drives the chat
        // indicator and the user's own avatar icon. For other users it drives the icon on the
        // GameObject stored under "GO" in their properties.
        if (user.Id == smartFox.MySelf.Id)
        {
            // For the moment the only update to user variables that I make is about microphones.
            if (changedVars.Contains("m"))
            {
                bool isActive = user.GetVariable("m").GetBoolValue();
                
                if(ChatManager.Instance != null)
                {
                    ChatManager.Instance.ShowMicro = isActive;
                }
            
                avatarManager.EnableMicroPicto(isActive);
            }
        }
        else
        {
            object avatarObject;
            if (changedVars.Contains("m") && user.Properties.TryGetValue("GO", out avatarObject) && avatarObject != null)
            {
                GameObject avatar = avatarObject as GameObject;
                avatar.GetComponent<AnimateRemoteAvatar>().ShowMicroPicto(user.GetVariable("m").GetBoolValue());
            }
        }
    }

    public void OnUserLeaveRoom(BaseEvent evt)
    {
        try
        {
            User user = (User)evt.Params["user"];
            // Exit events for the local user are ignored, and exceptions are only logged so one
            // bad event does not stop dispatch.
            if (user.Id == smartFox.MySelf.Id)
                return;

            avatarManager.RemoteAvatarLeaveRoom(user);
        }
        catch (System.Exception e)
        {
            Debug.Log("OnUserLeaveRoom " + e);
        }
    }

    public void OnDebugMessage(BaseEvent evt)
    {
        string message = (string)evt.Params["message"];
        Debug.Log("[SFS DEBUG] " + message);
    }

    #region Actions methods after callback from SFS (EVENTS FROM SMARTFOX)

    /**
    * If the current user is able to connect to the server, tells to the game script that
    * a connection has been established so that we can later proceed to the log in process
    */
    private void OnConnection(BaseEvent evt)
    {
        // The "success" parameter separates a completed connection from a failed attempt.
        bool success = (bool)evt.Params["success"];

        if (success)
        {
            LoginInterface.Instance.SetLoginVariables(false);
            if (extensionManager == null)
            {
                extensionManager = new CustomExtensionManager();
            }

        }
        else
        {
            /**
             * Remove SFS2X listeners and re-enable interface
             */                    
            OfflineMode();

        }
    }

    /**
     * If the current user was already connected and the connection is lost by any reason, 
     * resets the client and goes back to the login screen
     */
    private void OnConnectionLost(BaseEvent evt)
    {
        Reset();
    }

    private void OnLogin(BaseEvent evt)
    {
    }

    private void OnLoginError(BaseEvent evt)
    {
        try
        {

            // Any code other than 2 or 10 shows the server's own message text; an error while
            // reading the parameters is only logged.
            int errorCode = Convert.ToInt16(evt.Params["errorCode"]);
            if (errorCode == 2) // Bad account.
            {
                LoginInterface.Instance.SetErrorMessage("Compte ou mot de passe incorrect.");
            }
            else if (errorCode == 10) // No avatar, but can be auto re-logged.
            {
                LoginInterface.Instance.AutoLoginFail();
            }
            else
            {
                LoginInterface.Instance.SetErrorMessage((string)evt.Params["errorMessage"]);
            }

        }
        catch (System.Exception e)
        {
            Debug.Log("OnLoginError " + e);
        }
    }

    private void OnLogout(BaseEvent evt)
    {
        // Logging out resets the chat, disables the interactive menu and disposes the extension
        // manager, but it keeps the connection open.
        ChatManager.Instance.Reset();
        InteractiveMenuManager.Instance.enabled = false;
        extensionManager.Dispose();

    }

    private void OnJoinRoomError(BaseEvent evt)
    {

    }

    /**
    * On join room.
    */
    private void OnJoinRoom(BaseEvent evt)
    {
        if (ChatManager.Instance != null)
        {
            // On each room join the chat switches room and the guide list is cleared before the
            // avatar is placed.
            ChatManager.Instance.JoinNewRoom();
        }
        VisitEventManager.CleanGuideList();

        // The null callback means the response to this request is ignored.
        BundleManager.Instance.Download(ConnectionManager.adminDir + "new-visit", null);

        // When a login interface exists it loads the arrival scene, and OnLevelWasLoaded then
        // places the avatar. Without one, the avatar enters the room directly.
        if(LoginInterface.Instance != null)
            LoginInterface.Instance.LoadArrivee();
        else
        avatarManager.MyAvatarEnterRoom();
    }

    /** OnDestroy */
    public void OnDestroy()
    {
        DisconnectSmartfox();
    }

    public void DisconnectSmartfox()
    {
        if (smartFox != null)
        {
            // Listeners are removed before Disconnect, so a connection-lost event raised by
            // disconnecting cannot reach OnConnectionLost and start another Reset.
            smartFox.RemoveAllEventListeners();
            if(extensionManager != null)
            {
                extensionManager.Dispose();
                extensionManager = null;
            }
            smartFox.Disconnect();
            smartFox = null;
        }

    }
    #endregion

    public void Reset()
    {
        // Disconnecting comes first, so no server event arrives while the managers reset. The
        // final download leads back to ComputeServerData and a fresh client.
        DisconnectSmartfox();

        if (BundleManager.Instance != null)
        {
            BundleManager.Instance.Reset();
        }
        if (MapManager.Instance != null)
        {
            MapManager.Instance.Reset();
        }
        if (ChatManager.Instance != null)
        {
            ChatManager.Instance.Reset();
        }
        if (ParcoursManager.Instance != null)
        {
            ParcoursManager.Instance.Reset();
        }
        if (InteractiveMenuManager.Instance != null)
        {
            InteractiveMenuManager.Instance.Reset();
        }
        if (avatarManager != null)
        {
            avatarManager.DestroyMyAvatar();
        }

        Application.LoadLevel("LoginScreen");
        BundleManager.Instance.Download(ServersIpsFileAddress + "?uid=" + Environment.TickCount, ComputeServerData);
    }
}
