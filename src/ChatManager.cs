/*
 * The chat: a window with the room's public chat and one tab per private or group chat, a text
 * field that sends to the current tab (a line starting with '/' in the public tab may be an admin
 * command), the room's user list with its menu, the group-creation window and, while the user has
 * the floor, the microphone button. One persistent instance survives scene loads; it starts
 * disabled and Intro enables it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Sfs2X.Entities;

/// <summary>
/// Draws the chat every OnGUI pass and routes what the user types: Send forwards the line to the
/// current tab's group or, in the public tab, first offers it as an admin command and sends it as a
/// public message only when that returns false. Connection code pushes events in through the public
/// Add and Remove methods, and each message goes through AddMessage, which stamps the time, scrolls
/// the current tab and plays the notification. Groups are found by a pair of longs, private chats
/// by partner name, and a private chat becomes a group once a third user is added. Reset puts
/// everything back to its start state and disables the component.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class ChatManager : MonoBehaviour
{
    public static int maxMessage = 50;

    public GUISkin skin;
    public Texture2D microImage;
    public AudioClip notificationSound;

    /// <summary>
    /// Passed to every chat, both to lay out messages as they are added and to draw them.
    /// </summary>
    private const float messageWidth = 290;
    private static ChatManager myInstance;
    private InteractiveUserList userList;
    private PublicChat publicChat;
    /// <summary>
    /// The private and group chats in tab order; the public chat is held apart.
    /// </summary>
    private List<GroupChat> chats = new List<GroupChat>();
    /// <summary>
    /// Either publicChat or a member of chats; code casts it to GroupChat whenever it is not
    /// publicChat.
    /// </summary>
    private BaseChat current;
    /// <summary>
    /// Names ticked in the group window; cleared each time the window opens.
    /// </summary>
    private List<string> groupMembers = new List<string>();
    private Rect chatRect = new Rect(10, 10, 450, 300);
    private Rect groupRect = new Rect(470, 10, 230, 300);
    private Vector2 scroll;
    /// <summary>
    /// Set to jump the view to the bottom; cleared only on Repaint, so both the Layout and Repaint
    /// passes see the jump.
    /// </summary>
    private bool scrollDown;
    private string message = string.Empty;
    private bool showGroupWindow;
    private bool showMicro;
    private bool microActive;
    private bool audioNotification = true;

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
    }

    private void Start()
    {
        DontDestroyOnLoad(this);
        // Both the user list and the public chat need skin, which must be set before Start runs.
        userList = new InteractiveUserList(skin.GetStyle("MenuUser"), true);

        GUIStyle style = new GUIStyle(skin.label);
        // A wrapping copy of the label style, so long messages wrap instead of running out of the
        // view.
        style.wordWrap = true;
        publicChat = new PublicChat(style, Color.yellow);
        current = publicChat;

        GetComponent<AudioSource>().clip = notificationSound;
        // Disabled at the end of Start, so nothing is drawn until the component is enabled again.
        this.enabled = false;
    }

    private void OnGUI()
    {
        GUI.skin = skin;
        Event e = Event.current;

        // Return or keypad Enter sends, the same as the Envoyer button.
        if (e.type == EventType.KeyDown && (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter))
        {
            Send();
        }

        // Right-aligned, 300 px wide and half the screen high.
        Rect userRect = new Rect(Screen.width - 310, 10, 300, Screen.height * 0.5f);
        GUI.Box(userRect, string.Empty);
        string dropped = userList.Display(new Rect(userRect.x + 10, userRect.y + 10, userRect.width - 10, userRect.height - 20), microImage, chatRect);

        // A dropped user name opens a private chat from the public tab; in a group tab it asks the
        // server to add that user, unless they are already a participant.
        if (dropped != null)
        {
            if (current == publicChat)
            {
                AddPrivateChat(dropped);
            }
            else if (!((GroupChat)current).IsParticipant(dropped))
            {
                ConnectionManager.Instance.GetExtensionManager.AddGroupMember((GroupChat)current, dropped);
            }
        }

        GUI.Box(chatRect, string.Empty);
        GUILayout.BeginArea(new Rect(chatRect.x + 10, chatRect.y + 10, chatRect.width - 20, chatRect.height - 20));
        GUILayout.BeginHorizontal();
        DisplayTabs();

        GUILayout.BeginVertical();
        if (scrollDown)
        {
            // An infinite y is clamped by the scroll view to its bottom.
            scroll.y = Mathf.Infinity;
        }
        scroll = GUILayout.BeginScrollView(scroll, GUILayout.Height(chatRect.height - 50));
        current.DisplayMaximizedChatMessage(messageWidth);
        GUILayout.EndScrollView();
        if (e.type == EventType.Repaint)
        {
            scrollDown = false;
        }

        GUILayout.BeginHorizontal();
        message = GUILayout.TextField(message, GUILayout.Width(200));
        if (GUILayout.Button("Envoyer"))
        {
            Send();
        }
        // Shown only while the user has the floor; its tooltip and style follow microActive.
        if (showMicro && GUILayout.Button(new GUIContent(string.Empty, microActive ? TooltipType.MAXI_MICRO_CLOSE : TooltipType.MAXI_MICRO_OPEN), microActive ? "MicroOn" : "MicroOff", GUILayout.Width(30), GUILayout.Height(22)))
        {
            SwitchMicro();
        }
        GUILayout.EndHorizontal();
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
        GUILayout.EndArea();

        if (showGroupWindow)
        {
            // The window id comes from the enum, so it cannot clash with other windows.
            groupRect = GUI.Window((int)UnityWindowIdentifier.GROUP_CREATION, groupRect, GroupCreationWindow, "Nouveau groupe");
        }
    }

    // The tabs in a column: the public chat, then each private or group chat, marked while it has
    // unread messages; the current one has a button that closes it.
    private void DisplayTabs()
    {
        GUILayout.BeginVertical();
        if (GUILayout.Button("Public", TabStyle(publicChat), GUILayout.Width(90), GUILayout.Height(20)))
        {
            Select(publicChat);
        }

        // Iterates over a copy, since the close button removes from chats during the loop.
        foreach (GroupChat chat in chats.ToArray())
        {
            GUILayout.BeginHorizontal();
            if (GUILayout.Button(chat.GetName(), TabStyle(chat), GUILayout.Width(90), GUILayout.Height(20)))
            {
                Select(chat);
            }
            if (chat == current && GUILayout.Button("x", GUILayout.Width(20), GUILayout.Height(20)))
            {
                // A chat whose id pair is 0, 0 is only removed locally; the others call Leave
                // first.
                if (!chat.Is(0, 0))
                {
                    chat.Leave();
                }
                Remove(chat);
            }
            GUILayout.EndHorizontal();
        }

        if (GUILayout.Button("Créer un groupe", GUILayout.Width(110)))
        {
            groupMembers.Clear();
            showGroupWindow = true;
        }
        GUILayout.EndVertical();
    }

    private GUIStyle TabStyle(BaseChat chat)
    {
        // Selected wins over unread, and unread over plain.
        return skin.GetStyle(chat == current ? "TabSelected" : chat.HasNewMessage() ? "TabNew" : "Tab");
    }

    private void GroupCreationWindow(int id)
    {
        GUILayout.Label("Participants :");

        foreach (User user in userList.GetUserList())
        {
            if (user.IsItMe)
            {
                continue;
            }

            bool selected = groupMembers.Contains(user.Name);
            // Toggle returns the new state, so a difference means the user clicked it this pass.
            if (GUILayout.Toggle(selected, user.Name) != selected)
            {
                if (selected)
                {
                    groupMembers.Remove(user.Name);
                }
                else
                {
                    groupMembers.Add(user.Name);
                }
            }
        }

        GUILayout.BeginHorizontal();
        // With nobody ticked, Créer does nothing and the window stays open.
        if (GUILayout.Button("Créer") && groupMembers.Count > 0)
        {
            ConnectionManager.Instance.GetExtensionManager.CreateNewChatGroup(groupMembers);
            showGroupWindow = false;
        }
        if (GUILayout.Button("Annuler"))
        {
            showGroupWindow = false;
        }
        GUILayout.EndHorizontal();
    }

    private void Send()
    {
        // An empty field sends nothing; otherwise the field is cleared before sending.
        if (message.Length == 0)
        {
            return;
        }

        string line = message;
        message = string.Empty;

        if (current != publicChat)
        {
            ((GroupChat)current).SendMessage(line);
        }
        else if (!ConnectionManager.Instance.GetExtensionManager.SendAdminCommand(line))
        {
            ConnectionManager.Instance.GetExtensionManager.SendPublicMessage(line);
        }
    }

    private void SwitchMicro()
    {
        // Flipped first, then passed to the recorder, the server and the local avatar, in that
        // order.
        microActive = !microActive;

        if (VoiceChatRecorder.Instance != null)
        {
            VoiceChatRecorder.Instance.Transmit = microActive;
        }

        ConnectionManager.Instance.GetExtensionManager.ActiveRemoteMicroPicto(microActive);
        ConnectionManager.Instance.GetAvatarManager.ToggleMicro(microActive);
    }

    private void Select(BaseChat chat)
    {
        current = chat;
        // Every selection scrolls the chosen tab to its newest message.
        scrollDown = true;
    }

    private void Remove(GroupChat chat)
    {
        chats.Remove(chat);

        // Closing the current tab falls back to the public one.
        if (current == chat)
        {
            Select(publicChat);
        }
    }

    private string MyName
    {
        get { return ConnectionManager.Instance.GetSFSClient.MySelf.Name; }
    }

    private GroupChat FindGroup(long high, long low)
    {
        return chats.Find(c => c.Is(high, low));
    }

    // The private chat with this user, opened if needed.
    private GroupChat PrivateChat(string other)
    {
        // Found by partner name; a new chat is appended but not selected.
        GroupChat chat = chats.Find(c => c.isPrivateChat(other));

        if (chat == null)
        {
            chat = new GroupChat(other);
            chats.Add(chat);
        }

        return chat;
    }

    private void AddMessage(BaseChat chat, string sender, string msg)
    {
        // Local time as "HH:mm", so 2:05 pm shows as 14:05.
        chat.AddMessage(DateTime.Now.ToString("HH:mm"), sender, msg, messageWidth);

        if (chat == current)
        {
            scrollDown = true;
        }

        // Leave events pass a null msg, so they never sound; neither do my own messages.
        if (audioNotification && msg != null && sender != MyName)
        {
            GetComponent<AudioSource>().Play();
        }
    }

    public static ChatManager Instance
    {
        get { return myInstance; }
    }

    public bool ShowMicro
    {
        get { return showMicro; }
        set
        {
            showMicro = value;

            // Hiding the button while the micro is on goes through SwitchMicro, so the recorder,
            // server and avatar are switched off too.
            if (!showMicro && microActive)
            {
                SwitchMicro();
            }
        }
    }

    public bool IsMicroActive
    {
        get { return microActive; }
    }

    public void EnableAudioNotification(bool enable)
    {
        audioNotification = enable;
    }

    public IList<User> GetUserList()
    {
        return userList.GetUserList();
    }

    public bool IsPositionInsideTheWindow(Vector2 pos)
    {
        // False while disabled; the group window counts only while it is shown.
        return enabled && (userList.IsPositionInsideTheWindow(pos) || chatRect.Contains(pos) || showGroupWindow && groupRect.Contains(pos));
    }

    public void JoinNewRoom()
    {
        userList.Init();

        // The floor: user variable "m" (given to admins and guides at login).
        try
        {
            // Any exception while reading the variable leaves the micro button hidden.
            ShowMicro = ConnectionManager.Instance.GetSFSClient.MySelf.GetVariable("m").GetBoolValue();
        }
        catch (Exception)
        {
            ShowMicro = false;
        }
    }

    public void RemoteUserEnterRoom(User user)
    {
        userList.AddConnectedUser(user);
    }

    public void RemoteUserLeaveRoom(User user)
    {
        userList.RemoveConnectedUser(user.Name);
        // A null message in the public chat marks the user's leaving.
        AddMessage(publicChat, user.Name, null);
    }

    public void AddPublicMessage(string sender, string msg)
    {
        AddMessage(publicChat, sender, msg);
    }

    public void AddPrivateMessageFrom(string from, string msg)
    {
        AddMessage(PrivateChat(from), from, msg);
    }

    public void AddPrivateMessageTo(string to, string msg)
    {
        AddMessage(PrivateChat(to), MyName, msg);
    }

    public void AddPrivateChat(string other)
    {
        // No private chat with oneself.
        if (other != MyName)
        {
            Select(PrivateChat(other));
        }
    }

    public void AddGroupChat(long high, long low, string[] users, string msg, string from)
    {
        GroupChat chat = FindGroup(high, low);

        if (chat == null)
        {
            chat = new GroupChat(users, high, low);
            chats.Add(chat);

            if (from == MyName)
            {
                Select(chat);
            }
        }

        // An empty msg only creates or finds the chat.
        if (!string.IsNullOrEmpty(msg))
        {
            AddMessage(chat, from, msg);
        }
    }

    // A known group grows; else the private chat with user (who added newUser, or the partner when
    // I did) becomes this group.
    public void AddNewGroupMember(long high, long low, string newUser, string user)
    {
        GroupChat chat = FindGroup(high, low);

        if (chat != null)
        {
            chat.AddUser(newUser);
        }
        else
        {
            // The private chat, opened if none exists, takes the group id and the new member.
            PrivateChat(user).AddUser(newUser, high, low);
        }
    }

    public void AddGroupMessage(long high, long low, string from, string msg)
    {
        GroupChat chat = FindGroup(high, low);

        if (chat != null)
        {
            AddMessage(chat, from, msg);
        }
    }

    public void RemoveGroupMember(long high, long low, string username)
    {
        GroupChat chat = FindGroup(high, low);

        // The tab is removed only when RemoveUser returns true.
        if (chat != null && chat.RemoveUser(username))
        {
            Remove(chat);
        }
    }

    public void Reset()
    {
        userList.Reset();
        publicChat.Clear();
        chats.Clear();
        current = publicChat;
        message = string.Empty;
        showGroupWindow = false;

        // Transmission stops directly, without SwitchMicro's server and avatar calls.
        if (microActive && VoiceChatRecorder.Instance != null)
        {
            VoiceChatRecorder.Instance.Transmit = false;
        }

        showMicro = false;
        microActive = false;
        audioNotification = true;
        // Disabled again until it is enabled once more.
        this.enabled = false;
    }
}
