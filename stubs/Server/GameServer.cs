// Stand-in for the game's SmartFox server and its web services: lifetime, data files and the HTTP (proxy) side.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Server
{
    // Usable in-process: new GameServer(0, 0).Start() takes free ports, then Port and HttpPort tell which.
    public partial class GameServer
    {
        private static readonly string[] Levels = { "UNUSED", "ADMIN", "GUIDE", "NORMAL", "NORMAL_WITH_VOICE", "INVITED", "INVITED_WITH_VOICE", "GUEST" };
        private readonly string folder;
        private TcpListener sfsListener;
        private TcpListener httpListener;

        // folder holds data/ and www/; null: beside the program.
        public GameServer(int port = 9933, int httpPort = 8080, string folder = null)
        {
            Port = port;
            HttpPort = httpPort;
            this.folder = folder ?? AppContext.BaseDirectory;
        }

        public int Port { get; private set; }
        public int HttpPort { get; private set; }

        public void Start()
        {
            LoadData();
            // Listening on loopback lets only clients on the same machine connect, whereas the
            // real game server is reached by players over the network.
            sfsListener = new TcpListener(IPAddress.Loopback, Port);
            httpListener = new TcpListener(IPAddress.Loopback, HttpPort);
            sfsListener.Start();
            httpListener.Start();
            Port = ((IPEndPoint)sfsListener.LocalEndpoint).Port;
            HttpPort = ((IPEndPoint)httpListener.LocalEndpoint).Port;
            Accept(sfsListener, Serve);
            Accept(httpListener, ServeHttp);
        }

        public void Stop()
        {
            sfsListener?.Stop();
            httpListener?.Stop();
            lock (gate)
            {
                foreach (Session s in sessions.ToArray()) Drop(s);
            }
        }

        private static void Accept(TcpListener listener, Action<TcpClient> serve)
        {
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient c;
                    try
                    {
                        c = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    new Thread(() => serve(c)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        // data/accounts.txt: name;password;sex (0 boy, 1 girl, empty: no avatar yet);level (AuthorizationLevel name)
        // data/events.txt: id (= room name);title;flag (RoomFlag number);start;end (date or duration);tour id
        private void LoadData()
        {
            accounts.Clear();
            foreach (string[] f in Rows("accounts.txt"))
            {
                accounts.Add(new Account { Name = f[0], Password = f[1], Sex = f[2] == "" ? -1 : int.Parse(f[2]), Level = Array.IndexOf(Levels, f[3]) });
            }
            events.Clear();
            foreach (string[] f in Rows("events.txt"))
            {
                events.Add(new Event { Id = f[0], Title = f[1], Flag = int.Parse(f[2]), Start = f[3], End = f[4], Tour = int.Parse(f[5]) });
            }
        }

        private IEnumerable<string[]> Rows(string file)
        {
            return File.ReadAllLines(Path.Combine(folder, "data", file))
                .Where(l => l.Trim() != "" && !l.StartsWith("#"))
                .Select(l => l.Split(';').Select(x => x.Trim()).ToArray());
        }

        // Answers GET with an absolute URI (proxy request) or a plain path from www/, whatever the host; the query is ignored.
        private void ServeHttp(TcpClient c)
        {
            using (c)
            {
                try
                {
                    NetworkStream ns = c.GetStream();
                    StreamReader reader = new StreamReader(ns, Encoding.ASCII);
                    string[] request = (reader.ReadLine() ?? "").Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    string target = request.Length > 1 ? request[1] : "/";
                    if (target.StartsWith("http://"))
                    {
                        int slash = target.IndexOf('/', 7);
                        target = slash < 0 ? "/" : target.Substring(slash);
                    }
                    int query = target.IndexOfAny(new[] { '?', '#' });
                    string path = Uri.UnescapeDataString(query < 0 ? target : target.Substring(0, query)).TrimStart('/');
                    byte[] body = WebFile(path);
                    string status = body == null ? "404 Not Found" : "200 OK";
                    body = body ?? Encoding.UTF8.GetBytes("Not found: " + path);
                    string type = path.EndsWith(".xml") ? "text/xml" : path.EndsWith(".txt") || status != "200 OK" || body.Length == 0 ? "text/plain" : "application/octet-stream";
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: " + type + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    ns.Write(head, 0, head.Length);
                    ns.Write(body, 0, body.Length);
                    Console.WriteLine("[http] " + request[0] + " /" + path + " " + status);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[http] " + e.Message);
                }
            }
        }

        private byte[] WebFile(string path)
        {
            if (path == "world-services/new-visit") return new byte[0];
            string root = Path.GetFullPath(Path.Combine(folder, "www")) + Path.DirectorySeparatorChar;
            string file = Path.GetFullPath(Path.Combine(root, path));
            if (!file.StartsWith(root) || !File.Exists(file)) return null;
            byte[] bytes = File.ReadAllBytes(file);
            string[] lines = Encoding.UTF8.GetString(bytes).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            // The address file names the loopback port that is actually in use.
            if (path == "data/server_ip.txt" && lines.Length > 1 && lines[0] == "127.0.0.1") return Encoding.UTF8.GetBytes("127.0.0.1\n" + Port + "\n");
            return bytes;
        }
    }
}
