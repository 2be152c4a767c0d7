/*
 * Drives the bottom toolbar, world clicks and the configuration, visit and disconnect windows as a
 * single persistent manager. Awake enforces one instance, and Start sizes the skin's icon styles
 * and builds the two windows. Each GUI pass draws toolbar buttons from right to left, choosing
 * them by connection, current room and authorisation level, and then draws the windows on top.
 * Each LateUpdate turns a single new touch into either focusing a tagged interactive object or
 * moving the avatar on the ground. Other windows pause that input through EnableRollOver. Reset
 * returns all of this to the starting state and disables the component.
 */
using UnityEngine;
using System;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

public class InteractiveMenuManager : MonoBehaviour
{
    public GUISkin skin;
    public Color selectionColor;
    public Font mobileFont;
    public Font webFont;
    private static InteractiveMenuManager myInstance;
    private GUIStyle style;
    private AnimateMyAvatar myAvatar;
    /// <summary>
    /// When false, touches are ignored by ManagerRollOver; the configuration window and disconnect
    /// popup clear it while they are open.
    /// </summary>
    private bool isRollover;
    /// <summary>
    /// True while the camera targets the cathedral, which swaps that slot's button to "ZoomAvatar".
    /// </summary>
    private bool cathedraleZoom;
    private bool disconnectionPopup;
    private ConfigurationWindow config;
    private VisitWindow visitWindow;
    /// <summary>
    /// Object the camera is focused on; non-null blocks the parcours and cathedral buttons.
    /// </summary>
    private GameObject currentObject;
    private CameraZoom zoomCamera;
    /// <summary>
    /// Screen area covered by the toolbar, in GUI coordinates; touches inside it never reach the
    /// world.
    /// </summary>
    private Rect lowerMenuArea;

    private void Awake()
    {
        if(myInstance == null)
        {
            // The first instance becomes the singleton, and any later one destroys its whole
            // GameObject.
            myInstance = this;
        }
        else
        {
            DestroyImmediate(this.gameObject);
            return;
        }

        skin.font = mobileFont;
    }

    public void SetAvatar(AnimateMyAvatar avatar)
    {
        myAvatar = avatar;
    }

    public void OnDestroy()
    {

    }

    private void Start()
    {
        // Keeps the manager alive across scene loads so the singleton survives.
        DontDestroyOnLoad(this);

        GUIStyle button = skin.GetStyle("InteractionButton");
        style = new GUIStyle(button);
        // Copy of the interaction style whose focused state looks like hover.
        style.focused.background = button.hover.background;

        // Both windows receive the skin's "InteractionButton" style for their buttons.
        config = new ConfigurationWindow(500.0f, 300.0f, button);
        visitWindow = new VisitWindow(500.0f, 300.0f, button, skin);
        skin.label.font = mobileFont;

        button = skin.GetStyle("MapButton");
        // Each icon style is fixed at 45x45 to match the slot height used in DisplayLowerMenu.
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        button = skin.GetStyle("DisconnectButton");
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        button = skin.GetStyle("KickUser");
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        button = skin.GetStyle("ParcoursButton");
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        button = skin.GetStyle("ConfigButton");
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        button = skin.GetStyle("ZoomAvatar");
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        button = skin.GetStyle("ZoomCathedrale");
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        button = skin.GetStyle("BoutonAdmin");
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        button = skin.GetStyle("VisitList");
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        button = skin.GetStyle("GatherButton");
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        button = skin.GetStyle("PlayerPlay");
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        button = skin.GetStyle("PlayerStop");
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        button = skin.GetStyle("PlayerPause");
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        button = skin.GetStyle("GiveSpeech");
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        button = skin.GetStyle("RemoveSpeech");
        button.fixedHeight = 45;
        button.fixedWidth = 45;

        disconnectionPopup = false;
        cathedraleZoom = false;
        isRollover = true;
        // The component starts disabled, so no GUI or input runs until something sets enabled.
        this.enabled = false;
    }

    private void OnGUI()
    {
        GUI.skin = skin;
        DisplayLowerMenu();
    }

    private void LateUpdate()
    {
        ManagerRollOver();
    }

    #region PUBLIC_API
    public static InteractiveMenuManager Instance
    {
        get { return myInstance; }
    }

    public bool EnableRollOver
    {
        get { return isRollover; }
        set { isRollover = value; }
    }

    public void SetVisitID(int id)
    {
        visitWindow.SetVisitID(id);
    }

    public void SetZoomCamera(CameraZoom script)
    {
        zoomCamera = script;
    }

    public bool IsPositionInsideTheWindow(Vector2 pos)
    {
        return config.IsPositionInsideTheWindow(pos) || visitWindow.IsPositionInsideTheWindow(pos);
    }
    #endregion

    private void ManagerRollOver()
    {
        if (!isRollover)
            return;

        // SetAvatar must have been called first, since myAvatar is dereferenced; taps are ignored
        // while the avatar walks.
        if (Camera.main != null && !myAvatar.IsMoving)
        {
            if (Input.touchCount == 1)
            {
                Touch finger = Input.GetTouch(0);
                // Touch positions count y from the bottom, GUI rectangles from the top, so y is
                // flipped before hit tests.
                Vector2 posMouse = new Vector2(finger.position.x, Screen.height - finger.position.y);

                // Only a fresh touch counts, and only when no GUI control is held and the touch is
                // outside the toolbar and the chat window.
                if (finger.phase != TouchPhase.Began || GUIUtility.hotControl != 0 || lowerMenuArea.Contains(posMouse) || ChatManager.Instance != null && ChatManager.Instance.IsPositionInsideTheWindow(posMouse))
                    return;

                Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;

                // Objects are searched only on layer 9; only if that misses does a ray over all
                // layers look for "Ground".
                if (Physics.Raycast(mouseRay, out hit, Mathf.Infinity, 1 << 9))
                {
                    string tag = hit.transform.gameObject.tag;

                    if (tag == "InteractObject")
                    {
                        currentObject = hit.collider.gameObject;
                        // Focuses the camera on the object, stops the avatar and activates the
                        // object's script if it has one.
                        zoomCamera.SetTarget(currentObject.name);
                        ConnectionManager.Instance.GetAvatarManager.Avatar.GetComponent<AnimateMyAvatar>().LetsGoIdle();
                        InteractiveObject obj = currentObject.GetComponent<InteractiveObject>();
                        if (obj != null) {
                            obj.Enable(true);
                        }
                    }
                }
                else if (Physics.Raycast(mouseRay, out hit) && hit.transform.gameObject.tag == "Ground")
                {
                    myAvatar.MoveToPoint(hit.point);
                }
            }
        }
    }

    public bool IsConfigOrVisitListActive()
    {
        return config.IsActive() || visitWindow.IsActive();
    }

    public bool IsInteractiveObjectEnable()
    {
        return currentObject != null;
    }

    /// <summary>
    /// Same focusing as a tap, without idling the avatar; returns the object's script or null.
    /// </summary>
    public InteractiveObject EnableInteractiveObject(GameObject obj)
    {
        if (obj != null) {
            currentObject = obj;
            zoomCamera.SetTarget(currentObject.name);

            InteractiveObject script = currentObject.GetComponent<InteractiveObject>();

            if(script != null)
            {
                script.Enable(true);
            }

            return script;
        }
        return null;
    }

    /// <summary>
    /// Deactivates the focused object and sends the camera back to its default view.
    /// </summary>
    public void DisableInteractiveObjectWithDezoom()
    {
        if (currentObject != null)
        {
            InteractiveObject script = currentObject.GetComponent<InteractiveObject>();

            if (script != null)
            {
                script.Enable(false);
            }

            currentObject = null;
            if (zoomCamera != null)
            {
                zoomCamera.Reset();
            }
        }
    }

    private void EnableFullscreen()
    {
        // Toggles between a 724x480 window and full screen at the monitor's resolution.
        if (Screen.fullScreen)
            Screen.SetResolution(724, 480, false);
        else
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
    }

    private void DisplayLowerMenu()
    {
        float y, width, height;
        // Slot counter from the right edge. Each slot is 55 px (a 45 px button plus gap), and its
        // button x is Screen.width - left*55. On an 800 px screen the first four slots sit at 745,
        // 690, 635 and 580.
        int left = 1;

        y = Screen.height - 57;
        width = 55;
        height = 45;

        if (GUI.Button(new Rect(Screen.width - width, y, height, height), new GUIContent(string.Empty, TooltipType.LOGOUT), "DisconnectButton"))
        {
            disconnectionPopup = !disconnectionPopup;
        }

        ++left;

        if (GUI.Button(new Rect(Screen.width - left * width, y, height, height), new GUIContent(string.Empty, TooltipType.OPTIONS), "ConfigButton"))
        {
            config.Enable();
        }

        ++left;

        if (GUI.Button(new Rect(Screen.width - left * width, y, height, height), new GUIContent(string.Empty, TooltipType.MAP), "MapButton"))
        {
            MapManager.Instance.Toggle();
        }

        ++left;

        if (cathedraleZoom)
        {
            // Returns the camera to the avatar; Event.current.Use consumes the click so no later
            // control reacts to it this pass.
            if (GUI.Button(new Rect(Screen.width - left * width, y, height, height), new GUIContent(string.Empty, TooltipType.AVATAR), "ZoomAvatar"))
            {
                if (zoomCamera != null)
                {
                    zoomCamera.Reset();
                }
                cathedraleZoom = false;
                currentObject = null;
                Event.current.Use();
            }
        }
        else
        {
            if (GUI.Button(new Rect(Screen.width - left * width, y, height, height), new GUIContent(string.Empty, TooltipType.CATHEDRALE), "ZoomCathedrale"))
            {
                if (currentObject == null)
                {
                    // The cathedral view is allowed only with nothing focused, and the returned
                    // target becomes currentObject.
                    currentObject = zoomCamera.SetTarget("CentreCathedrale");
                    cathedraleZoom = true;
                    Event.current.Use();
                }
            }
        }

        ++left;
        SmartFox smartFox = ConnectionManager.Instance.GetSFSClient;

        if (smartFox != null)
        {
            // The authorisation level is read from the user property "i" and picks admin or
            // visit-list buttons.
            AuthorizationLevel level = (AuthorizationLevel)smartFox.MySelf.Properties["i"];

            // In the starting room, a parcours slot comes before the admin or visit-list slot.
            if (smartFox.LastJoinedRoom.Name == ConnectionManager.startingRoom)
            {
                if (GUI.Button(new Rect(Screen.width - left * width, y, height, height), new GUIContent(string.Empty, TooltipType.PARCOURS), "ParcoursButton"))
                {
                    if (currentObject == null)
                    {
                        ParcoursManager.Instance.Enable();
                    }
                }

                ++left;

                if (level == AuthorizationLevel.ADMIN || level == AuthorizationLevel.GUIDE)
                {
                    if (GUI.Button(new Rect(Screen.width - left * width, y, height, height), new GUIContent(string.Empty, TooltipType.ADMIN_COMMAND), "BoutonAdmin"))
                    {
                        visitWindow.Enable();
                    }
                }
                else
                {
                    if (GUI.Button(new Rect(Screen.width - left * width, y, height, height), new GUIContent(string.Empty, TooltipType.VISIT_LIST), "VisitList"))
                    {
                        visitWindow.Enable();
                    }
                }

                //compute in which area mouse click does not enable our avatar to move
                lowerMenuArea = new Rect(Screen.width - left * width, y, left * width, height);
            }
            else
            {
                if (level == AuthorizationLevel.ADMIN || level == AuthorizationLevel.GUIDE)
                {
                    if (GUI.Button(new Rect(Screen.width - left * width, y, height, height), new GUIContent(string.Empty, TooltipType.ADMIN_COMMAND), "BoutonAdmin"))
                    {
                        visitWindow.Enable();
                    }
                }
                else
                {
                    if (currentObject == null)
                    {
                        // Non-admins outside the starting room with nothing focused also get a
                        // text button above the toolbar to call back the guide.
                        if (GUI.Button(new Rect(Screen.width - 110, Screen.height - (width + 50), 100, 30), "Retour au guide", "InteractionButton"))
                        {
                            ConnectionManager.Instance.GetExtensionManager.GuideReturn();
                        }
                    }
                        
                    if (GUI.Button(new Rect(Screen.width - left * width, y, height, height), new GUIContent(string.Empty, TooltipType.VISIT_LIST), "VisitList"))
                    {
                        visitWindow.Enable();
                    }
                }

                //compute in which area mouse click does not enable our avatar to move
                lowerMenuArea = new Rect(Screen.width - left * width, y, left * width, height);
            }

            // The visit window is drawn only while connected, since it needs the level.
            visitWindow.Display(level);
        }
        else
        {
            // Without a client only a 30 px wide parcours button follows the first four slots.
            if (GUI.Button(new Rect(Screen.width - left * width, y, 30, height), new GUIContent(string.Empty, TooltipType.PARCOURS), "ParcoursButton"))
            {
                if (currentObject == null)
                {
                    ParcoursManager.Instance.Enable();
                }
            }

            //compute in which area mouse click does not enable our avatar to move
            lowerMenuArea = new Rect(Screen.width - left * width, y, left * width, height);
        }

        // Drawn last, so the configuration window and popup appear above the toolbar.
        config.Display();

        DisconnectPopup();
    }

    public void ComputeVisitList(GuidedVisit[] tab)
    {
        visitWindow.ComputeVisitList(tab);
    }

    public void UpdateCreatedRoomInfo(string uid)
    {
        visitWindow.UpdateCreatedRoomInfo(uid);
    }

    public void CloseEvent(string uid)
    {
        visitWindow.CloseEvent(uid);
    }

    public void StartEvent(string uid)
    {
        visitWindow.StartEvent(uid);
    }

    private void DisconnectPopup()
    {
        if (!disconnectionPopup)
            return;

        // Clears EnableRollOver on every pass while the popup is shown; each dismissing button
        // sets it back.
        isRollover = false;

        SmartFox smartFox = ConnectionManager.Instance.GetSFSClient;

        // With no client or in the starting room, only disconnecting or cancelling is offered.
        if (smartFox == null || smartFox.LastJoinedRoom.Name == ConnectionManager.startingRoom)
        {
            Rect zone = new Rect((Screen.width - 350) * 0.5f, (Screen.height - 100) * 0.5f, 350, 100);
            GUIContent text = new GUIContent("Voulez-vous vous déconnecter?");
            Vector2 size = GUI.skin.label.CalcSize(text);
            float height;

            size.y = GUI.skin.label.CalcHeight(text, size.x);
            // Splits the space left by the text and the 30 px buttons into three equal gaps. For a
            // 20 px text line, (100 - 20 - 30) / 3 ≈ 16.7, so buttons start about 53.3 px down.
            height = (zone.height - size.y - 30) / 3.0f;

            GUI.Box(zone, string.Empty);
            GUI.Label(new Rect(zone.x + (zone.width - size.x) * 0.5f, zone.y + height, size.x, 50), text);
            height = zone.y + 2 * height + size.y;

            if (GUI.Button(new Rect(zone.x + 65, height, 100, 30), "OK", "InteractionButton"))
            {
                Disconnect();
            }

            if (GUI.Button(new Rect(zone.x + 185, height, 100, 30), "Annuler", "InteractionButton"))
            {
                disconnectionPopup = false;
                isRollover = true;
            }
        }
        else
        {
            Rect zone = new Rect((Screen.width - 380) * 0.5f, (Screen.height - 100) * 0.5f, 380, 100);
            GUIContent text = new GUIContent("Voulez-vous quitter l'évènement en cours ou vous déconnecter?");
            Vector2 size = GUI.skin.label.CalcSize(text);
            float height;

            size.y = GUI.skin.label.CalcHeight(text, size.x);
            height = (zone.height - size.y - 30) / 3.0f;

            GUI.Box(zone, string.Empty);
            GUI.Label(new Rect(zone.x + (zone.width - size.x) * 0.5f, zone.y + height, size.x, 50), text);
            height = zone.y + 2 * height + size.y;

            if (GUI.Button(new Rect(zone.x + 20, height, 100, 30), "Quitter", "InteractionButton"))
            {
                // Leaving the event means joining the starting room again without disconnecting.
                ConnectionManager.Instance.GetExtensionManager.JoinRoom(ConnectionManager.startingRoom);
                disconnectionPopup = false;
                isRollover = true;
            }

            if (GUI.Button(new Rect(zone.x + 140, height, 100, 30), "Déconnexion", "InteractionButton"))
            {
                Disconnect();
            }

            if (GUI.Button(new Rect(zone.x + 260, height, 100, 30), "Annuler", "InteractionButton"))
            {
                disconnectionPopup = false;
                isRollover = true;
            }
        }
    }

    private void Disconnect()
    {
        if (ConnectionManager.Instance != null)
        {
            ConnectionManager.Instance.Reset();
        }
    }

    /// <summary>
    /// Restores defaults and drops the camera reference after resetting it, so SetZoomCamera must
    /// be called again before camera use. The windows are reset and the component is disabled.
    /// </summary>
    public void Reset()
    {
        isRollover = true;
        currentObject = null;
        cathedraleZoom = false;
        disconnectionPopup = false;

        if (zoomCamera != null)
        {
            zoomCamera.Reset();
            zoomCamera = null;
        }

        visitWindow.Reset();
        config.Reset();
        this.enabled = false;
    }
}
