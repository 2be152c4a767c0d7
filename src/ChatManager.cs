/*
 * The chat: the room's user list and the floor (microphone) state. One persistent instance
 * survives scene loads; it starts disabled and Intro enables it.
 */
using UnityEngine;
using System.Collections.Generic;
using Sfs2X.Entities;

public class ChatManager : MonoBehaviour
{
    public static int maxMessage = 50;

    public GUISkin skin;
    public Texture2D microImage;

    private static ChatManager myInstance;
    private InteractiveUserList userList;
    private bool showMicro;
    private bool microActive;
    private bool audioNotification;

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
        userList = new InteractiveUserList(skin.GetStyle("MenuUser"), true);
        this.enabled = false;
    }

    public static ChatManager Instance
    {
        get { return myInstance; }
    }

    public bool ShowMicro
    {
        get { return showMicro; }
        set { showMicro = value; }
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
        return enabled && userList.IsPositionInsideTheWindow(pos);
    }

    public void JoinNewRoom()
    {
        userList.Init();
    }

    public void RemoteUserEnterRoom(User user)
    {
        userList.AddConnectedUser(user);
    }

    public void RemoteUserLeaveRoom(User user)
    {
        userList.RemoveConnectedUser(user.Name);
    }

    public void AddPublicMessage(string sender, string msg)
    {
    }

    public void AddPrivateMessageFrom(string from, string msg)
    {
    }

    public void AddPrivateMessageTo(string to, string msg)
    {
    }

    public void AddPrivateChat(string other)
    {
    }

    public void AddGroupChat(long high, long low, string[] users, string msg, string from)
    {
    }

    public void AddNewGroupMember(long high, long low, string newUser, string user)
    {
    }

    public void AddGroupMessage(long high, long low, string from, string msg)
    {
    }

    public void RemoveGroupMember(long high, long low, string username)
    {
    }

    public void Reset()
    {
        userList.Reset();
        showMicro = false;
        microActive = false;
        this.enabled = false;
    }
}
