/*
 * Holds the other participants of one chat conversation and sends messages to it. The high/low
 * pair identifies a server-side group. When both are zero, the chat is private and messages go to
 * the single partner in names[0]. The user's own name is kept out of the list, and a short display
 * label is rebuilt from first words of names whenever membership changes. AddUser and RemoveUser
 * update the list, and RemoveUser's result tells the caller when the conversation is over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

public class GroupChat : BaseChat, IEnumerable
{
    private List<string> names;
    /// <summary>
    /// Group identifier sent with group messages and QuitGroupChat; 0/0 marks a private one-to-one
    /// chat.
    /// </summary>
    private long high, low;
    /// <summary>
    /// Cached display label; GetName computes it lazily while it is null.
    /// </summary>
    private string groupName;

    public GroupChat()
    {
        high = 0;
        low = 0;
        names = null;
    }

    public GroupChat(string other)
    {
        high = 0;
        low = 0;

        // Opening a chat with oneself returns early and leaves names null.
        if(other == ConnectionManager.Instance.GetSFSClient.MySelf.Name)
        {
            return;
        }

        names = new List<string>(1);
        names.Add(other);
    }

    public GroupChat(string[] users, long h, long l)
    {
        high = h;
        low = l;
        names = new List<string>();

        string myName = ConnectionManager.Instance.GetSFSClient.MySelf.Name;

        // Filters out the local user so names holds only the other participants.
        foreach(string name in users)
        {
            if(name != myName)
            {
                names.Add(name);
            }
        }

        ComputeGroupName();
    }

    public IEnumerator GetEnumerator()
    {
        return names.GetEnumerator();
    }

    public bool Is(long h, long l)
    {
        return this.high == h && this.low == l;
    }

    public long High
    {
        get { return this.high; }
    }

    public long Low
    {
        get { return this.low; }
    }


    public string[] Users()
    {
        return names.ToArray();
    }

    /// <summary>
    /// True only for an uncomputed label with exactly one participant equal to name.
    /// </summary>
    public bool isPrivateChat(string name)
    {
        return groupName == null && names.Count == 1 && names.Contains(name);
    }

    /// <summary>
    /// Builds the label from first words joined by ", " up to 30 characters, then adds ", ...".
    /// Example: "alpha beta" and "gamma" give "alpha", then 5+5+2 = 12 &lt; 30, so "alpha, gamma,
    /// ...". One name gives "alpha, ...", and an empty list gives "...".
    /// </summary>
    private void ComputeGroupName()
    {
        const int messageWidth = 30;
        string name;
        int res;

        if (names.Count == 1)
        {
            name = names[0];
            res = name.IndexOf(' ');

            if (res != -1)
            {
                groupName = name.Substring(0, res) + ", ...";
            }
            else
            {
                groupName = name + ", ...";
            }

            return;
        }

        if (names.Count == 0)
        {
            groupName = "...";
            return;
        }

        groupName = null;

        for (int i = 0; i < names.Count; ++i)
        {
            name = names[i];

            if (groupName == null)
            {
                //remove spaces
                res = name.IndexOf(' ');
                if (res != -1)
                {
                    groupName = name.Substring(0, res);
                }
                else
                {
                    groupName = name;
                }
            }
            else
            {
                res = name.IndexOf(' ');
                if (res != -1)
                {
                    name = name.Substring(0, res);
                }

                // Length the label would have after appending ", " and this name.
                res = groupName.Length + name.Length + 2;

                // Exactly 30 characters keeps the name, adds the ellipsis and stops. Going longer
                // drops this and every later name.
                if (res == messageWidth)
                {
                    groupName = groupName + ", " + name + ", ...";
                    return;
                }
                else
                {
                    if (res < messageWidth)
                    {
                        groupName = groupName + ", " + name;
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        groupName += ", ...";
    }

    public string GetName()
    {
        // A private chat is named after its partner, not given a computed label.
        if(high == 0 && low == 0)
        {
            return names[0];
        }

        if(groupName == null)
        {
            ComputeGroupName();
        }
        return groupName;
    }

    public bool IsParticipant(string name)
    {
        return names.Contains(name);
    }

    public void AddUser(string name, long h, long l)
    {
        names.Add(name);

        // A second participant turns a private chat into a group. It adopts the given identifier
        // only if none is set yet.
        if(names.Count > 1)
        {
            if(high == 0 && low == 0)
            {
                high = h;
                low = l;
            }

            ComputeGroupName();
        }
    }

    public void AddUser(string name)
    {
        names.Add(name);

        if (names.Count > 1)
        {
            ComputeGroupName();
        }
    }

    /// <summary>
    /// Returns true when the chat should end: the local user left or nobody remains. The local-user
    /// case returns before relabelling.
    /// </summary>
    public bool RemoveUser(string username)
    {
        names.Remove(username);

        if(username == ConnectionManager.Instance.GetSFSClient.MySelf.Name)
        {
            return true;
        }

        ComputeGroupName();

        if (names.Count == 0)
        {
            return true;
        }

        return false;
    }

    public void SendMessage(string msg)
    {
        if(high == 0 && low == 0)
        {
            ConnectionManager.Instance.GetExtensionManager.SendPrivateMessage(msg, names[0]);
        }
        else
        {
            // Group messages are sent only while at least one other participant remains.
            if(names.Count > 0)
            {
                ConnectionManager.Instance.GetExtensionManager.SendGroupMessage(high, low, msg);
            }
        }
    }

    public void Leave()
    {
        ConnectionManager.Instance.GetExtensionManager.QuitGroupChat(high, low);
    }

    /// <summary>
    /// Empties and drops the list; names may already be null from the self-chat constructor.
    /// </summary>
    ~GroupChat()
    {
        if(names != null)
        {
            names.Clear();
            names = null;
        }
    }
}
