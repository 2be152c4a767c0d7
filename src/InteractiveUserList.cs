/*
 * Keeps a sorted roster of the users in the room and draws it each frame with Unity's
 * immediate-mode GUI. Init must run first: it rebuilds the list so it holds only the local user,
 * and AddConnectedUser and RemoveConnectedUser then track arrivals and departures. Display draws
 * the roster and a context menu for each user. The menu offers private chat to everyone, and eject
 * and microphone control to admins and guides. Display also returns the username of a user dropped
 * on the chat area. Reset and Dispose leave the list null, so Init is needed again before drawing
 * or counting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities;

public class InteractiveUserList : System.IDisposable
{
    /// <summary>
    /// With panel false, both rectangles stay zero-sized until Reset, so IsPositionInsideTheWindow
    /// reports false everywhere. Otherwise the panel is 300 px wide with a 10 px right margin and
    /// half the screen high: on 1280x720 it spans x 970 to 1270 and is 360 px tall.
    /// </summary>
    public InteractiveUserList(GUIStyle mus, bool panel)
    {
        menuUserStyle = mus;
        scrollViewVector = Vector2.zero;

        if (panel) {
            panelRect = new Rect(Screen.width-310, 10, 300, Screen.height*0.5f);
            buttonRect = new Rect(Screen.width-30,10,30,30);
        }
    }

    public IList<User> GetUserList()
    {
        return connectedUser.Values;
    }

    public void Init()
    {
        // Other users may carry their scene object under "GO". Those objects are destroyed so a
        // rebuilt roster leaves none behind, while the local user's object is kept.
        if (connectedUser != null) {
            int mine = ConnectionManager.Instance.GetSFSClient.MySelf.Id;

            foreach (User user in connectedUser.Values) {
                object gameObject;

                if (user.Id != mine) {
                    if (user.Properties.TryGetValue("GO", out gameObject)) {
                        GameObject go = (GameObject)gameObject;

                        GameObject.Destroy(go);
                        user.Properties.Remove("GO");
            } } }
            connectedUser.Clear();
        }
        // The list is keyed by username, so Add throws ArgumentException if a second user with the
        // same name is added.
        connectedUser = new SortedList<string,User>( new UsernameComparer() );

        User me = ConnectionManager.Instance.GetSFSClient.MySelf;
        connectedUser.Add(me.Name,me);
    }

    public int Count
    {
        get {
            return connectedUser.Count;
        }
    }

    protected void finalize()
    {
        if (connectedUser != null) {
            connectedUser.Clear();
            connectedUser = null;
        }
    }

    public void Dispose()
    {
        if (connectedUser != null) {
            connectedUser.Clear();
            connectedUser = null;
        }
    }

    public void Reset()
    {
        if (connectedUser != null) {
            connectedUser.Clear();
        }
        connectedUser = null;

        scrollViewVector     = Vector2.zero;
        panelRect            = new Rect(Screen.width-310, 10, 300, Screen.height*0.5f);
        buttonRect           = new Rect(Screen.width-30,10,30,30);
    }

    /// <summary>
    /// The drag is handled before the list is drawn, so the floating name and the drop test use
    /// this frame's mouse. A non-null name is returned only on the frame the button is released
    /// inside chatZone. The area opened here is closed at the end of _DisplayConnectedList.
    /// </summary>
    public string Display(Rect zone,Texture2D micro, Rect chatZone)
    {
        string result = DragAndDropUser(chatZone);

        GUILayout.BeginArea(zone);
        _DisplayConnectedList(micro);

        return result;
    }

    private void DisplayConnectedList(Texture2D micro)
    {
        GUI.Box(panelRect,string.Empty);
        GUILayout.BeginArea(new Rect(panelRect.x+10,panelRect.y+10,panelRect.width-10,panelRect.height-20));
        _DisplayConnectedList(micro);
    }

    private void _DisplayConnectedList(Texture2D micro)
    {
        GUILayout.BeginVertical();
        User selected = null;

        GUILayout.BeginHorizontal();
        if (connectedUser.Count == 1) {
            GUILayout.Label("1 présent dans cet espace");
        }
        else {
            GUILayout.Label(connectedUser.Count + " présents dans cet espace");
        }
        GUILayout.EndHorizontal();

        // The microphone icon is placed by hand at y = pos in scroll-view coordinates, so pos must
        // advance by the icon height plus the 5 px spacing after each row. With a 16 px icon, rows
        // start at 0, 21 and 42.
        scrollViewVector = GUILayout.BeginScrollView(scrollViewVector);
        int pos = 0;
        int incr = 5+ (int)micro.height;

        // While a menu is open, names are plain labels, so no other user can be selected and no
        // drag can start.
        if (selectedUser != null) {
            foreach (User user in connectedUser.Values) {
                GUILayout.BeginHorizontal();

                // The icon width is reserved first so names stay aligned. A failure reading "m" is
                // swallowed, and the row is then drawn without the icon.
                try {
                    GUILayout.Space(micro.width);

                    if (user.GetVariable("m").GetBoolValue()) {
                        GUI.DrawTexture(new Rect(0,pos,micro.width,micro.height),micro);
                    }
                }
                catch (System.Exception) {
                }

                GUILayout.Label(user.Name,menuUserStyle,GUILayout.Height(micro.height));
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.Space(5);

                pos += incr;
            }
        }
        else {
            foreach (User user in connectedUser.Values) {
                GUILayout.BeginHorizontal();

                try {
                    GUILayout.Space(micro.width);

                    if (user.GetVariable("m").GetBoolValue()) {
                        GUI.DrawTexture(new Rect(0,pos,micro.width,micro.height),micro);
                    }
                }
                catch (System.Exception) {
                }

                if ( GUILayout.Button(user.Name,menuUserStyle,GUILayout.Height(micro.height)) ) {
                    selected = user;
                }
                else if ( GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition) ) {
                    if ( Input.GetMouseButton(0) && dragging == null ) 	{
                        dragging = user;
                    }
                    else if (Input.GetMouseButtonUp(0)) {
                        dragging = null;
                    }
                }

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.Space(5);

                pos += incr;
            }
        }
        
        GUILayout.EndScrollView();
        GUILayout.EndVertical();
        GUILayout.EndArea();

        // Clicking your own name opens no menu. Otherwise a 120x120 menu is anchored at the click.
        if (selected != null && selected != selectedUser) {
            if (selected.Id == ConnectionManager.Instance.GetSFSClient.MySelf.Id) {
               return;
            }

            selectedUser = selected;

            menuPosition = new Rect (Event.current.mousePosition.x, Event.current.mousePosition.y, 120, 120);
        }

        if (selectedUser != null) {
            DisplayMenuUser();
        }
    }

    /// <summary>
    /// Any release ends the drag, but the name is returned only when the release falls inside
    /// chatZone.
    /// </summary>
    private string DragAndDropUser(Rect chatZone)
    {
        if (dragging == null)
            return null;
        
        Vector2 pos = Event.current.mousePosition;
        GUI.Label(new Rect(pos.x,pos.y, 200, 50), dragging.Name);
        
        if (Input.GetMouseButtonUp(0)) {
            if (chatZone.Contains(pos)) {
                string name = dragging.Name;
                
                dragging = null;
                return name;
            }
            dragging = null;
        }

        return null;
    }

    private void DisplayMenuUser()
    {
        // Any left-button event outside the menu closes it without acting.
        if (Event.current.isMouse && Event.current.button == 0) {
            if (!menuPosition.Contains(
                new Vector2(Event.current.mousePosition.x,Event.current.mousePosition.y)) ) {
                selectedUser = null;
                return;
            }
        }

        GUI.Box(menuPosition, selectedUser.Name);
        GUILayout.BeginArea(new Rect (menuPosition.x+10, menuPosition.y+25, menuPosition.width, menuPosition.height));
        GUILayout.BeginVertical();

        if (GUILayout.Button("Chat privé",menuUserStyle)) {
            ChatManager.Instance.AddPrivateChat(selectedUser.Name);
            selectedUser = null;
        }

        GUILayout.Space(5);
        object level;

        // The local user's "i" property holds its AuthorizationLevel. Without it, or below ADMIN and
        // GUIDE, only private chat is offered.
        if ( ConnectionManager.Instance.GetSFSClient.MySelf.Properties.TryGetValue("i", out level) ) {
            AuthorizationLevel authLevel = (AuthorizationLevel)level;

            if (authLevel == AuthorizationLevel.ADMIN || authLevel == AuthorizationLevel.GUIDE) {

                if (GUILayout.Button("Ejecter",menuUserStyle)) {
                    ConnectionManager.Instance.GetExtensionManager.KickUser(selectedUser);
                    selectedUser = null;
                }

                GUILayout.Space(5);

                // The target's current "m" value decides which single microphone button appears.
                // Each action clears selectedUser, which closes the menu.
                try {
                    bool enable = selectedUser.GetVariable("m").GetBoolValue();

                    if (!enable && GUILayout.Button("Donner la parole",menuUserStyle)) {
                        ConnectionManager.Instance.GetExtensionManager.EnableMicroFor(selectedUser);
                        selectedUser = null;
                    }

                    else if (enable && GUILayout.Button("Retirer la parole",menuUserStyle)) {
                        ConnectionManager.Instance.GetExtensionManager.DisableMicroFor(selectedUser);
                        selectedUser = null;
                    }

                    GUILayout.Space(5);
                }
                catch (System.Exception) {
                }
            }
        }

        GUILayout.EndVertical();
        GUILayout.EndArea();
    }

    public bool IsPositionInsideTheWindow(Vector2 pos)
    {
        return panelRect.Contains(pos) || buttonRect.Contains(pos);
    }

    public void AddConnectedUser(User user)
    {
        connectedUser.Add(user.Name,user);
    }

    public void RemoveConnectedUser(string username)
    {
        connectedUser.Remove(username);
    }

    private Rect                            panelRect;
    private Rect                            buttonRect;
    private Rect                            menuPosition;
    private Vector2                         scrollViewVector;
    private GUIStyle                        menuUserStyle;
    private SortedList<string, User>        connectedUser;

    private User                            selectedUser;
    private User                            dragging;
}
