// The host's scenes and prefabs, built in code from plain placeholders: only the objects that the
// game's scripts look up by name, tag, layer or component.
using UnityEngine;

/// <summary>
/// Builds each scene's objects in code: Register hands three builders to Player under scene names.
/// The LoginScreen builder creates the managers and wires them to avatar prefabs and microphone
/// textures; these are made once and kept in static fields for later builds. Arrivee lays out spawn
/// points, a flat ground, the mobile flying buttons, three cameras, two zoom points and an
/// interactive statue. One lazily built skin, with fixed sizes for three styles, is shared by the
/// managers, while the disconnected screen gets a fresh one. Avatar builds the child hierarchy that
/// other code, including Host.Screen, finds by path.
/// </summary>
public static class Scenes
{
    // The ground of the nave, at the height of the map's points of interest.
    public const float GroundHeight = 15.83552f;

    /// <summary>
    /// Static, so every LoginScreen build after the first reuses the same prefabs and textures.
    /// </summary>
    private static Transform clientMale, clientFemale, remoteMale, remoteFemale;
    private static Texture2D muteMicro, openedMicro;
    /// <summary>
    /// Created on first use of Skin and shared by each manager given it.
    /// </summary>
    private static GUISkin skin;

    public static void Register()
    {
        Player.RegisterScene("LoginScreen", BuildLoginScreen);
        Player.RegisterScene("Arrivee", BuildArrivee);
        Player.RegisterScene("DisconnectedFromServer", BuildDisconnectedFromServer);
    }

    private static GUISkin Skin
    {
        get
        {
            if (skin == null)
            {
                skin = new GUISkin();
                // InteractionButton is fixed at 100 × 30; the two radio styles are 20 × 20.
                skin.GetStyle("InteractionButton").fixedWidth = 100;
                skin.GetStyle("InteractionButton").fixedHeight = 30;
                foreach (string radio in new[] { "RadioON", "RadioOFF" })
                {
                    skin.GetStyle(radio).fixedWidth = skin.GetStyle(radio).fixedHeight = 20;
                }
            }
            return skin;
        }
    }

    private static T Add<T>(string name) where T : Component
    {
        // A new GameObject named name holding only a new T.
        return new GameObject(name).AddComponent<T>();
    }

    private static void BuildLoginScreen()
    {
        // The prefabs and textures are created on the first build only.
        if (clientMale == null)
        {
            clientMale = Avatar("ClientMale", false);
            clientFemale = Avatar("ClientFemale", false);
            remoteMale = Avatar("RemoteMale", true);
            remoteFemale = Avatar("RemoteFemale", true);
            muteMicro = new Texture2D(32, 32);
            muteMicro.name = "muteMicro";
            openedMicro = new Texture2D(32, 32);
            openedMicro.name = "openedMicro";
        }

        // On a later build, BundleManager's and ChatManager's Awake destroy the new copy when an
        // instance already exists, so the wiring below only counts the first time.
        Add<ConnectionManager>("ConnectionManager");

        BundleManager bundle = Add<BundleManager>("BundleManager");
        bundle.clientAvatarMalePrefab = clientMale;
        bundle.clientAvatarFemalePrefab = clientFemale;
        bundle.remoteAvatarMalePrefab = remoteMale;
        bundle.remoteAvatarFemalePrefab = remoteFemale;
        bundle.muteMicro = muteMicro;
        bundle.openedMicro = openedMicro;

        ChatManager chat = Add<ChatManager>("ChatManager");
        chat.skin = Skin;
        chat.microImage = openedMicro;
        // 2205 samples at 22050 Hz on one channel: a clip a tenth of a second long.
        chat.notificationSound = AudioClip.Create("notification", 2205, 1, 22050, false, false);

        Add<JavascriptHandler>("JavascriptHandler");
        Add<PopupManager>("PopupManager");

        InteractiveMenuManager menu = Add<InteractiveMenuManager>("InteractiveMenuManager");
        menu.skin = Skin;
        menu.mobileFont = new Font();
        menu.webFont = new Font();

        MapManager map = Add<MapManager>("MapManager");
        map.skin = Skin;
        map.map = new Texture2D(1024, 768);
        map.title = new Texture2D(300, 40);
        map.icon = new Texture2D(33, 33);
        map.icon.name = "MapIcon";

        Add<ParcoursManager>("ParcoursManager").skin = Skin;
        Add<VoiceChatRecorder>("VoiceChat");

        Add<LoginInterface>("LoginInterface").skin = Skin;
    }

    private static void BuildArrivee()
    {
        GameObject spawn = new GameObject("SpawnPoint");
        // The main spawn point sits at the origin on the ground.
        spawn.transform.position = new Vector3(0, GroundHeight, 0);
        // The rooms of the guided visits (data/events.txt) are this scene with their own spawn points.
        new GameObject("Spawnvisite-choeur").transform.position = new Vector3(60, GroundHeight, 0);
        new GameObject("Spawnvisite-nef").transform.position = new Vector3(0, GroundHeight, 30);
        new GameObject("Spawnvisite-crypte").transform.position = new Vector3(-60, GroundHeight, 0);

        GameObject ground = new GameObject("Ground");
        ground.tag = "Ground";
        ground.transform.position = new Vector3(0, GroundHeight, 0);
        BoxCollider floor = ground.AddComponent<BoxCollider>();
        // A collider 1000 × 1000 and nearly flat, with its centre at GroundHeight.
        floor.size = new Vector3(1000, 0.01f, 1000);

        Add<Joystick>("Joystick");

        GameObject flying = new GameObject("FlyingMobil");
        // Both insets sit 60 px in from the right edge; Up is 60 px higher than Down. Screen.width
        // is read when the scene is built.
        Child(flying, "Up").AddComponent<GUITexture>().pixelInset = new Rect(Screen.width - 60, 200, 50, 50);
        Child(flying, "Down").AddComponent<GUITexture>().pixelInset = new Rect(Screen.width - 60, 140, 50, 50);
        flying.transform.Find("Up").GetComponent<GUITexture>().texture = new Texture2D(50, 50);
        flying.transform.Find("Down").GetComponent<GUITexture>().texture = new Texture2D(50, 50);
        flying.AddComponent<FlyingControlMobil>();

        GameObject fps = new GameObject("HUDFPS");
        fps.AddComponent<GUIText>();
        fps.AddComponent<HUDFPS>();

        GameObject main = new GameObject("Main Camera");
        main.tag = "MainCamera";
        main.AddComponent<Camera>();
        main.AddComponent<AudioListener>();
        main.AddComponent<CameraAlvilorQuiRessembleARien>();

        GameObject zoom = new GameObject("ZoomCamera");
        zoom.AddComponent<Camera>();
        zoom.AddComponent<AudioListener>();
        zoom.AddComponent<CameraZoom>();

        // The centre zoom point: desired distance 180, within 134 to 220.
        ZoomPoint("CentreCathedrale", new Vector3(0, GroundHeight, 0), 180, 134, 220);

        GameObject statue = new GameObject("StatueStGrat");
        statue.transform.position = new Vector3(-132.009f, GroundHeight + 1, -110.0f);
        // The statue gets its layer, tag, collider and InteractiveObject together; its zoom point
        // uses close distances, 5 within 2 to 10.
        statue.layer = 9;
        statue.tag = "InteractObject";
        statue.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
        statue.AddComponent<InteractiveObject>();
        ZoomPoint("StatueStGrat", statue.transform.position, 5, 2, 10);

        GameObject intro = new GameObject("IntroCamera");
        intro.AddComponent<Camera>();
        intro.AddComponent<Animation>();
        intro.AddComponent<Intro>();
    }

    private static void BuildDisconnectedFromServer()
    {
        DisconnectedFromServer screen = Add<DisconnectedFromServer>("DisconnectedFromServer");
        // A fresh skin, not the shared one.
        screen.skin = new GUISkin();
        screen.mobileFont = new Font();
        screen.webFont = new Font();
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>
    /// A ZoomPoint-tagged object at position whose ValueCam holds the desired, minimum and maximum
    /// distances.
    /// </summary>
    private static void ZoomPoint(string name, Vector3 position, float distance, float min, float max)
    {
        GameObject point = new GameObject(name);
        point.tag = "ZoomPoint";
        point.transform.position = position;
        ValueCam value = point.AddComponent<ValueCam>();
        value.desiredDistance = distance;
        value.minDistance = min;
        value.maxDistance = max;
    }

    private static Transform Avatar(string name, bool remote)
    {
        GameObject avatar = new GameObject(name);
        // Marked as a prefab before any component is added.
        Player.MakePrefab(avatar);
        avatar.AddComponent<CharacterController>();
        avatar.AddComponent<NavMeshAgent>();
        avatar.AddComponent<Animation>();
        avatar.AddComponent<AudioSource>();
        if (remote)
        {
            // Remote avatars get the remote animation and voice playback; the local one gets only
            // AnimateMyAvatar.
            avatar.AddComponent<AnimateRemoteAvatar>();
            avatar.AddComponent<VoiceChatPlayer>();
        }
        else
        {
            avatar.AddComponent<AnimateMyAvatar>();
        }

        GameObject body = Child(avatar, "pCube1");
        Child(body, "AvatarName").AddComponent<TextMesh>();
        // Host.Screen reads this child as the microphone picture and the SoundVolume child below
        // as the level meter.
        Child(body, "ControlVolume").AddComponent<Renderer>();
        // Picked by the name's suffix: "ClientFemale" gets a "Femme" child, the others "Homme".
        Child(body, name.EndsWith("Female") ? "Femme" : "Homme");
        GameObject meter = Child(body, "SoundVolume");
        meter.AddComponent<MeshFilter>();
        meter.AddComponent<Renderer>();
        meter.AddComponent<SoundVolume>();
        return avatar.transform;
    }
}
