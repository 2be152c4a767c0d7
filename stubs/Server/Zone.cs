// Stand-in for the game's SmartFox server (zone Cathedrale): users, rooms, login and the routing of the extension messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

namespace Server
{
    public partial class GameServer
    {
        private const string StartRoom = "Arrivee";
        private readonly object gate = new object();
        private readonly List<Account> accounts = new List<Account>();
        private readonly List<Event> events = new List<Event>();
        private readonly List<Session> sessions = new List<Session>();
        private readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        private readonly List<Group> groups = new List<Group>();
        private int lastUserId;
        private int lastRoomId;

        private class Account { public string Name, Password; public int Sex, Level; }
        private class Event { public string Id, Title, Start, End; public int Flag, Tour; }
        private class Room { public int Id; public string Name; public List<Session> Users = new List<Session>(); }
        private class Group { public long G, J; public List<string> Members; }
        private class Session
        {
            public TcpClient Client;
            public int Id;
            public string Name;
            public byte Sex;
            public int Level;
            public bool Micro;
            public Room Room;
        }

        private void Serve(TcpClient c)
        {
            Session s = new Session { Client = c };
            lock (gate) sessions.Add(s);
            Console.WriteLine("[sfs] connection from " + c.Client.RemoteEndPoint);
            try
            {
                Stream stream = c.GetStream();
                for (SFSObject m; (m = Protocol.Read(stream)) != null;)
                {
                    try
                    {
                        lock (gate) Handle(s, m);
                    }
                    catch (Exception e) when (!(e is IOException))
                    {
                        Console.WriteLine("[sfs] bad message from " + (s.Name ?? "a guest to be") + ": " + e.Message);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            lock (gate) Drop(s);
        }

        private void Handle(Session s, SFSObject m)
        {
            if (m.GetUtfString("t") == "login" && s.Name == null)
            {
                Login(s, m.GetUtfString("n"), m.GetUtfString("p"), m.GetUtfString("z"), m.ContainsKey("d") ? (SFSObject)m.GetSFSObject("d") : new SFSObject());
            }
            else if (m.GetUtfString("t") == "ext" && s.Room != null)
            {
                Extension(s, m.GetUtfString("c"), (SFSObject)m.GetSFSObject("d"));
            }
        }

        // Guest (empty name): C.B; account: C.A with its level; errors 2 (bad account), 10 (no avatar yet), 6 (already in).
        private void Login(Session s, string name, string password, string zone, SFSObject p)
        {
            if (zone != "Cathedrale")
            {
                Error(s, "loginError", 4, "Zone inconnue : " + zone);
                return;
            }
            if (name == "")
            {
                int n = 1;
                while (ByName("Invite" + n) != null) n++;
                s.Name = "Invite" + n;
                s.Level = 7;
                s.Sex = p.ContainsKey("S") ? p.GetByte("S") : (byte)0;
            }
            else
            {
                Account a = accounts.Find(x => x.Name == name && x.Password == password);
                if (a == null)
                {
                    Error(s, "loginError", 2, "Compte ou mot de passe incorrect.");
                    return;
                }
                if (p.ContainsKey("S")) a.Sex = p.GetByte("S");
                if (a.Sex < 0)
                {
                    Error(s, "loginError", 10, "Aucun avatar choisi pour ce compte.");
                    return;
                }
                if (ByName(name) != null)
                {
                    Error(s, "loginError", 6, "Ce compte est déjà connecté.");
                    return;
                }
                s.Name = name;
                s.Level = a.Level;
                s.Sex = (byte)a.Sex;
            }
            s.Id = ++lastUserId;
            s.Micro = s.Level == 1 || s.Level == 2;
            Console.WriteLine("[sfs] login " + s.Name + " (user " + s.Id + ", level " + Levels[s.Level] + ", sex " + s.Sex + ")");
            SFSObject login = Message("login");
            login.PutSFSObject("u", UserObject(s));
            Send(s, login);
            SFSObject data = new SFSObject();
            data.PutByte("S", s.Sex);
            if (s.Level != 7) data.PutByte("i", (byte)s.Level);
            data.PutUtfString("|", Guid.NewGuid().ToString("N"));
            Send(s, s.Level == 7 ? "C.B" : "C.A", data);
            Join(s, StartRoom);
        }

        private void Extension(Session s, string cmd, SFSObject p)
        {
            SFSObject o = new SFSObject();
            Group g;
            switch (cmd)
            {
                case "V.C":
                    p.PutInt("U", s.Id);
                    p.PutByte("S", s.Sex);
                    ToRoom(s.Room, cmd, p, s);
                    break;
                case "V.J":
                    Session dest = sessions.Find(x => x.Name != null && x.Id == p.GetInt("U"));
                    p.PutInt("U", s.Id);
                    p.PutByte("S", s.Sex);
                    Send(dest, cmd, p);
                    break;
                case "D.E":
                    o.PutUtfString("O", s.Name);
                    o.PutUtfString("M", p.GetUtfString("M"));
                    ToRoom(s.Room, cmd, o);
                    break;
                case "D.F":
                    Session to = ByName(p.GetUtfString("p"));
                    if (to == null) break;
                    o.PutUtfString("O", s.Name);
                    o.PutUtfString("M", p.GetUtfString("M"));
                    Send(to, cmd, o);
                    p.PutUtfString("p", to.Name);
                    Send(s, cmd, p);
                    break;
                case "D.A":
                    g = NewGroup(p.GetUtfStringArray("T").Append(s.Name));
                    foreach (string member in g.Members) Send(ByName(member), cmd, GroupInvitation(g, s.Name));
                    break;
                case "D.B":
                    string added = p.GetUtfString("n");
                    string partner = p.ContainsKey("G") ? null : p.GetUtfString("p");
                    g = partner == null ? groups.Find(x => x.G == p.GetLong("G") && x.J == p.GetLong("J")) : NewGroup(new[] { s.Name, partner });
                    if (g == null || g.Members.Contains(added)) break;
                    foreach (string member in g.Members)
                    {
                        SFSObject b = GroupIds(g);
                        b.PutUtfString("n", added);
                        b.PutUtfString("p", member == s.Name && partner != null ? partner : s.Name);
                        Send(ByName(member), cmd, b);
                    }
                    g.Members.Add(added);
                    Send(ByName(added), "D.A", GroupInvitation(g, s.Name));
                    break;
                case "D.D":
                case "D.G":
                    g = groups.Find(x => x.G == p.GetLong("G") && x.J == p.GetLong("J"));
                    if (g == null || !g.Members.Contains(s.Name)) break;
                    o = GroupIds(g);
                    if (cmd == "D.D") o.PutUtfString("O", s.Name);
                    if (cmd == "D.D") o.PutUtfString("M", p.GetUtfString("M"));
                    else o.PutUtfString("q", s.Name);
                    foreach (string member in g.Members) Send(ByName(member), cmd, o);
                    if (cmd == "D.G") g.Members.Remove(s.Name);
                    break;
                case "A.K":
                    Session kicked = ByName(p.GetUtfString("N"));
                    if (kicked == null) break;
                    Console.WriteLine("[sfs] " + kicked.Name + " kicked by " + s.Name);
                    Drop(kicked);
                    break;
                case "A.A":
                    o.PutUtfString("M", p.GetUtfString("M"));
                    ToRoom(s.Room, "D.E", o);
                    break;
                case "A.M":
                    ToRoom(s.Room, cmd, p, s);
                    break;
                case "M.A":
                case "M.B":
                    Session u = sessions.Find(x => x.Name != null && x.Id == p.GetInt("U"));
                    if (u == null || u.Room == null) break;
                    u.Micro = cmd == "M.A";
                    SFSObject vars = Message("vars");
                    vars.PutInt("i", u.Id);
                    vars.PutSFSObject("v", Variables(u));
                    foreach (Session x in u.Room.Users) Send(x, vars);
                    break;
                case "P.A":
                    int k = 0;
                    foreach (Event e in events.OrderBy(x => x.Flag == 5))
                    {
                        SFSObject info = new SFSObject();
                        info.PutUtfString("=", e.Title);
                        info.PutUtfString("a", e.Id);
                        info.PutInt("F", e.Flag);
                        info.PutUtfString("s", e.Start);
                        info.PutUtfString("t", e.End);
                        if (s.Level == 1 || s.Level == 2) info.PutBool("i", true);
                        o.PutSFSObject((k++).ToString(), info);
                    }
                    Send(s, cmd, o);
                    break;
                case "P.D":
                case "P.B":
                case "P.C":
                    Event ev = events.Find(x => x.Id == p.GetUtfString("a"));
                    if (ev == null) break;
                    ev.Flag = cmd == "P.D" ? 1 : cmd == "P.B" ? 2 : 5;
                    Console.WriteLine("[sfs] event " + ev.Id + " now " + ev.Flag + " (by " + s.Name + ")");
                    o.PutUtfString("a", ev.Id);
                    if (cmd == "P.D") Send(s, cmd, o);
                    else foreach (Session x in sessions.Where(x => x.Room != null)) Send(x, cmd, o);
                    break;
                case "P.F":
                    foreach (Session x in s.Room.Users.Where(x => x != s && (x.Level == 1 || x.Level == 2))) o.PutUtfString(o.Size().ToString(), x.Name);
                    Send(s, cmd, o);
                    break;
                case "R.A":
                    string name = p.GetUtfString("r");
                    Event target = events.Find(x => x.Id == name);
                    if (name != StartRoom && (target == null || target.Flag < 1 || target.Flag > 4))
                    {
                        Error(s, "joinError", 20, "Salle fermée : " + name);
                        break;
                    }
                    Join(s, name);
                    o.PutUtfString("r", name);
                    Send(s, "V.T", o);
                    SFSObject visit = new SFSObject();
                    visit.PutInt("I", target == null ? 0 : target.Tour);
                    Send(s, "P.E", visit);
                    break;
                case "U.D":
                    Send(s, cmd, o);
                    break;
                case "U.C":
                    break;
                default:
                    if (!cmd.StartsWith("V.") && !cmd.StartsWith("M.")) break;
                    p.PutInt("U", s.Id);
                    ToRoom(s.Room, cmd, p, s);
                    break;
            }
        }

        // The admin's promotion, typed on the stand-in's console: U.B {i = level} to the connected user NAME.
        public string Promote(string name, string level)
        {
            int i = Array.IndexOf(Levels, level);
            lock (gate)
            {
                Session s = ByName(name);
                if (s == null) return "[sfs] unknown user: " + name;
                if (i < 0) return "[sfs] unknown level: " + level;
                s.Level = i;
                SFSObject o = new SFSObject();
                o.PutByte("i", (byte)i);
                Send(s, "U.B", o);
                return "[sfs] " + name + " promoted to " + level;
            }
        }

        private void Join(Session s, string name)
        {
            Leave(s, true);
            Room r;
            if (!rooms.TryGetValue(name, out r)) rooms[name] = r = new Room { Id = ++lastRoomId, Name = name };
            r.Users.Add(s);
            s.Room = r;
            SFSObject join = Message("join");
            join.PutInt("i", r.Id);
            join.PutUtfString("n", r.Name);
            SFSObject list = new SFSObject();
            foreach (Session u in r.Users) list.PutSFSObject(list.Size().ToString(), UserObject(u));
            join.PutSFSObject("l", list);
            Send(s, join);
            SFSObject enter = Message("enter");
            enter.PutInt("r", r.Id);
            enter.PutSFSObject("u", UserObject(s));
            foreach (Session u in r.Users.Where(u => u != s)) Send(u, enter);
            Console.WriteLine("[sfs] " + s.Name + " joins " + r.Name + " (" + r.Users.Count + " there)");
        }

        // Exit events to the room's users (and to the leaver when it stays connected).
        private void Leave(Session s, bool toLeaver)
        {
            if (s.Room == null) return;
            SFSObject exit = Message("exit");
            exit.PutInt("r", s.Room.Id);
            exit.PutInt("i", s.Id);
            foreach (Session u in s.Room.Users.Where(u => u != s || toLeaver)) Send(u, exit);
            s.Room.Users.Remove(s);
            Console.WriteLine("[sfs] " + s.Name + " leaves " + s.Room.Name);
            s.Room = null;
        }

        private void Drop(Session s)
        {
            if (!sessions.Remove(s)) return;
            Leave(s, false);
            s.Client.Close();
            Console.WriteLine("[sfs] disconnected: " + (s.Name ?? "(not logged in)"));
        }

        private Session ByName(string name)
        {
            return sessions.Find(x => x.Name != null && x.Name == name);
        }

        private Group NewGroup(IEnumerable<string> members)
        {
            byte[] id = Guid.NewGuid().ToByteArray();
            Group g = new Group { G = BitConverter.ToInt64(id, 0), J = BitConverter.ToInt64(id, 8), Members = members.Distinct().ToList() };
            groups.Add(g);
            return g;
        }

        private static SFSObject GroupIds(Group g)
        {
            SFSObject o = new SFSObject();
            o.PutLong("G", g.G);
            o.PutLong("J", g.J);
            return o;
        }

        private static SFSObject GroupInvitation(Group g, string from)
        {
            SFSObject o = GroupIds(g);
            o.PutUtfStringArray("T", g.Members.ToArray());
            o.PutUtfString("M", "");
            o.PutUtfString("O", from);
            return o;
        }

        private static SFSObject Variables(Session s)
        {
            SFSObject v = new SFSObject();
            v.PutBool("m", s.Micro);
            return v;
        }

        private static SFSObject UserObject(Session s)
        {
            SFSObject u = new SFSObject();
            u.PutInt("i", s.Id);
            u.PutUtfString("n", s.Name);
            u.PutSFSObject("v", Variables(s));
            return u;
        }

        private static SFSObject Message(string kind)
        {
            SFSObject m = new SFSObject();
            m.PutUtfString("t", kind);
            return m;
        }

        private void Error(Session s, string kind, short code, string text)
        {
            SFSObject m = Message(kind);
            m.PutShort("e", code);
            m.PutUtfString("m", text);
            Send(s, m);
            Console.WriteLine("[sfs] " + kind + " " + code + ": " + text);
        }

        private void ToRoom(Room r, string cmd, SFSObject p, Session except = null)
        {
            foreach (Session u in r.Users.Where(u => u != except)) Send(u, cmd, p);
        }

        private void Send(Session to, string cmd, SFSObject p)
        {
            SFSObject m = Message("ext");
            m.PutUtfString("c", cmd);
            m.PutSFSObject("d", p);
            Send(to, m);
        }

        private static void Send(Session to, SFSObject m)
        {
            if (to == null) return;
            try
            {
                Protocol.Write(to.Client.GetStream(), m);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
        }
    }
}
