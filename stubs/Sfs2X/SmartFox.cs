// Replacement for the SmartFoxServer 2X C# client API (Sfs2X): the SmartFox client (TCP connection, event queue, own user, joined room).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
    // A reader thread queues what arrives; ProcessEvents applies it (users, room) and calls the listeners on the caller's thread.
    public class SmartFox
    {
        private readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();
        private readonly List<KeyValuePair<LogLevel, EventListenerDelegate>> logListeners = new List<KeyValuePair<LogLevel, EventListenerDelegate>>();
        private readonly Queue<SFSObject> inbox = new Queue<SFSObject>();
        private readonly Dictionary<int, User> users = new Dictionary<int, User>();
        private readonly object sendLock = new object();
        private TcpClient client;
        private Stream stream;
        private volatile bool connected;
        private int generation;   // one per Connect; a closed connection's reader thread no longer reports

        /// <summary>
        /// The debug flag is ignored, and nothing extra is logged because of it.
        /// </summary>
        public SmartFox(bool debug) { }

        /// <summary>
        /// Setting this has no effect: Run always connects by plain TCP, while the library can fall
        /// back to BlueBox HTTP tunnelling.
        /// </summary>
        public bool UseBlueBox { get; set; }
        public bool IsConnected { get { return connected; } }
        public User MySelf { get; private set; }
        public Room LastJoinedRoom { get; private set; }

        public void Connect(string host, int port)
        {
            int gen;
            lock (inbox) gen = ++generation;
            new Thread(() => Run(host, port, gen)) { IsBackground = true, Name = "SmartFox reader" }.Start();
        }

        // Closes quietly: no CONNECTION_LOST, and what was still queued is dropped.
        public void Disconnect()
        {
            lock (inbox)
            {
                generation++;
                inbox.Clear();
                connected = false;
            }
            client?.Close();
        }

        public void Send(IRequest request)
        {
            if (!connected) return;
            try
            {
                lock (sendLock) Protocol.Write(stream, request.Message);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        public void AddEventListener(string type, EventListenerDelegate listener)
        {
            if (!listeners.ContainsKey(type)) listeners[type] = new List<EventListenerDelegate>();
            if (!listeners[type].Contains(listener)) listeners[type].Add(listener);
        }

        public void RemoveEventListener(string type, EventListenerDelegate listener)
        {
            if (listeners.ContainsKey(type)) listeners[type].Remove(listener);
        }

        public void RemoveAllEventListeners() { listeners.Clear(); }

        public void AddLogListener(LogLevel level, EventListenerDelegate listener)
        {
            logListeners.Add(new KeyValuePair<LogLevel, EventListenerDelegate>(level, listener));
        }

        public void ProcessEvents()
        {
            while (true)
            {
                SFSObject m;
                lock (inbox)
                {
                    if (inbox.Count == 0) return;
                    m = inbox.Dequeue();
                }
                BaseEvent e = Apply(m);
                if (e == null) continue;
                Log(LogLevel.DEBUG, "Event " + e.Type + (e.Params.ContainsKey("cmd") ? " " + e.Params["cmd"] : ""));
                List<EventListenerDelegate> list;
                if (listeners.TryGetValue(e.Type, out list))
                {
                    foreach (EventListenerDelegate listener in list.ToArray()) listener(e);
                }
            }
        }

        private void Run(string host, int port, int gen)
        {
            TcpClient c = new TcpClient();
            try
            {
                c.Connect(host, port);
            }
            catch (Exception)
            {
                c.Dispose();
                Enqueue(Local("connection", false), gen);
                return;
            }
            lock (inbox)
            {
                if (gen != generation)
                {
                    c.Close();
                    return;
                }
                client = c;
                stream = c.GetStream();
                connected = true;
            }
            Enqueue(Local("connection", true), gen);
            try
            {
                for (SFSObject m; (m = Protocol.Read(c.GetStream())) != null;) Enqueue(m, gen);
            }
            catch (Exception)
            {
            }
            c.Close();
            lock (inbox)
            {
                if (gen == generation) connected = false;
            }
            Enqueue(Local("lost", false), gen);
        }

        private static SFSObject Local(string kind, bool success)
        {
            SFSObject m = new SFSObject();
            m.PutUtfString("t", kind);
            m.PutBool("s", success);
            return m;
        }

        private void Enqueue(SFSObject m, int gen)
        {
            lock (inbox)
            {
                if (gen == generation) inbox.Enqueue(m);
            }
        }

        private void Log(LogLevel level, string message)
        {
            foreach (KeyValuePair<LogLevel, EventListenerDelegate> l in logListeners)
            {
                if (l.Key <= level) l.Value(new BaseEvent("log", new Hashtable { { "message", message } }));
            }
        }

        // Turns one message into its event, keeping MySelf, the known users and the joined room up to date.
        private BaseEvent Apply(SFSObject m)
        {
            Hashtable p = new Hashtable();
            string type;
            User user;
            switch (m.GetUtfString("t"))
            {
                case "connection":
                    type = SFSEvent.CONNECTION;
                    p["success"] = m.GetBool("s");
                    break;
                case "lost":
                    type = SFSEvent.CONNECTION_LOST;
                    // Unlike the library's CONNECTION_LOST, this event carries no "reason"
                    // parameter.
                    break;
                case "login":
                    users.Clear();
                    MySelf = null;
                    MySelf = ReadUser((SFSObject)m.GetSFSObject("u"));
                    // The login event here has no parameters, while the library's carries "user"
                    // and "data", so listeners must read MySelf instead.
                    type = SFSEvent.LOGIN;
                    break;
                case "loginError":
                case "joinError":
                    type = m.GetUtfString("t") == "loginError" ? SFSEvent.LOGIN_ERROR : SFSEvent.ROOM_JOIN_ERROR;
                    p["errorCode"] = m.GetShort("e");
                    p["errorMessage"] = m.GetUtfString("m");
                    break;
                case "join":
                    Room room = new Room(m.GetInt("i"), m.GetUtfString("n"));
                    SFSObject list = (SFSObject)m.GetSFSObject("l");
                    foreach (string key in list.GetKeys()) room.AddUser(ReadUser((SFSObject)list.GetSFSObject(key)));
                    LastJoinedRoom = room;
                    // No "room" parameter is set, unlike the library's ROOM_JOIN, so listeners
                    // must read LastJoinedRoom.
                    type = SFSEvent.ROOM_JOIN;
                    break;
                case "enter":
                    user = ReadUser((SFSObject)m.GetSFSObject("u"));
                    if (LastJoinedRoom != null && LastJoinedRoom.Id == m.GetInt("r")) LastJoinedRoom.AddUser(user);
                    // A user entering the room raises no event here, whereas the library raises
                    // USER_ENTER_ROOM.
                    return null;
                case "exit":
                    if (LastJoinedRoom == null || LastJoinedRoom.Id != m.GetInt("r")) return null;
                    if (!users.TryGetValue(m.GetInt("i"), out user)) return null;
                    LastJoinedRoom.RemoveUser(user);
                    if (!user.IsItMe) users.Remove(user.Id);
                    type = SFSEvent.USER_EXIT_ROOM;
                    p["user"] = user;
                    break;
                case "vars":
                    if (!users.TryGetValue(m.GetInt("i"), out user)) return null;
                    type = SFSEvent.USER_VARIABLES_UPDATE;
                    p["user"] = user;
                    p["changedVars"] = SetVariables(user, (SFSObject)m.GetSFSObject("v"));
                    break;
                case "ext":
                    type = SFSEvent.EXTENSION_RESPONSE;
                    p["cmd"] = m.GetUtfString("c");
                    p["params"] = m.GetSFSObject("d");
                    break;
                default:
                    return null;
            }
            return new SFSEvent(type, p);
        }

        private User ReadUser(SFSObject o)
        {
            User user;
            int id = o.GetInt("i");
            if (!users.TryGetValue(id, out user))
            {
                user = new User(id, o.GetUtfString("n"), MySelf == null || MySelf.Id == id);
                users[id] = user;
            }
            SetVariables(user, (SFSObject)o.GetSFSObject("v"));
            return user;
        }

        private static ArrayList SetVariables(User user, SFSObject vars)
        {
            ArrayList names = new ArrayList();
            foreach (string name in vars.GetKeys())
            {
                user.SetVariable(new UserVariable(name, vars.data[name]));
                names.Add(name);
            }
            return names;
        }
    }
}
