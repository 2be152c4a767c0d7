// Test helper: a server stand-in on free ports, the game's web addresses proxied to it, and the
// host running the client in this process.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Server;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Game : IDisposable
{
    // The web addresses of the game go through this proxy, pointed at each test's server.
    private sealed class LocalProxy : IWebProxy
    {
        public Uri Target;
        public ICredentials Credentials { get; set; }
        public Uri GetProxy(Uri destination) { return Target; }
        public bool IsBypassed(Uri host) { return false; }
    }

    private static readonly LocalProxy proxy = new LocalProxy();
    private readonly string folder;

    public GameServer Server { get; private set; }
    public Host Host { get; private set; }

    static Game()
    {
        HttpClient.DefaultProxy = proxy;
    }

    // serverIp: the address file's text, when it is not the server's own.
    public Game(string serverIp = null)
    {
        if (serverIp != null)
        {
            folder = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(AppContext.BaseDirectory, "data"), Path.Combine(folder, "data"));
            Directory.CreateDirectory(Path.Combine(folder, "www", "data"));
            File.WriteAllText(Path.Combine(folder, "www", "data", "server_ip.txt"), serverIp);
        }
        Server = new GameServer(0, 0, folder);
        Server.Start();
        proxy.Target = new Uri("http://127.0.0.1:" + Server.HttpPort);
        Host = new Host();
        Host.Start();
    }

    public string Screen
    {
        get { return Host.Screen(); }
    }

    // Runs frames until the condition holds; false after maxFrames.
    public bool Until(Func<bool> condition, int maxFrames = 500)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            Host.Step();
            if (condition())
            {
                return true;
            }
            Thread.Sleep(2);
        }
        return false;
    }

    public bool UntilScreen(string text, int maxFrames = 500)
    {
        return Until(() => Host.Screen().Contains(text), maxFrames);
    }

    // Fills the login form and sends it.
    public void Login(string name, string password)
    {
        Assert.True(UntilScreen("Mot de passe"), Screen);
        Click(GUIFrame.Controls.First(c => c.kind == "TextField"));
        Run("type " + name);
        Click(GUIFrame.Controls.First(c => c.kind == "PasswordField"));
        Run("type " + password, "press Connexion");
    }

    // Waits for the own avatar in Arrivee, then ends the intro with a key.
    public GameObject EnterWorld()
    {
        Assert.True(Until(() => Application.loadedLevelName == "Arrivee" && GameObject.FindGameObjectsWithTag("Player").Length > 0), Screen);
        Run("key Space 2", "wait 2");
        return GameObject.FindGameObjectsWithTag("Player")[0];
    }

    public void Click(DrawnControl c)
    {
        Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", c.rect.x + c.rect.width / 2, c.rect.y + c.rect.height / 2));
    }

    // Another user, logged in straight through the client API.
    public SmartFox Other(string name, string password)
    {
        SmartFox sfs = new SmartFox(false);
        bool joined = false;
        sfs.AddEventListener(SFSEvent.CONNECTION, e => sfs.Send(new LoginRequest(name, password, "Cathedrale", new SFSObject())));
        sfs.AddEventListener(SFSEvent.ROOM_JOIN, e => joined = true);
        sfs.Connect("127.0.0.1", Server.Port);
        Assert.True(Until(() => { sfs.ProcessEvents(); return joined; }));
        return sfs;
    }

    // Another user shows its avatar to the room at x, z (V.C: the room's users create it).
    public static void ShowAvatar(SmartFox sfs, float x, float z)
    {
        SFSObject v = new SFSObject();
        foreach (string k in new[] { "X", "Y", "Z", "A", "B", "C", "V", "R" })
        {
            v.PutFloat(k, k == "X" ? x : k == "Y" ? Scenes.GroundHeight : k == "Z" ? z : 0);
        }
        sfs.Send(new ExtensionRequest("V.C", v));
    }

    // What the client prints (logs, external calls, sounds, movies) while the action runs.
    public static string Printed(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    public void Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Host.Run(line);
        }
    }

    public void Dispose()
    {
        Server.Stop();
        Player.Reset();
        Device.Reset();
        ConnectionManager.nbConnexion = 0;
        VisitWindow.currentEvent = null;
        if (folder != null)
        {
            Directory.Delete(folder, true);
        }
    }

    private static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string file in Directory.GetFiles(from))
        {
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }
    }
}
