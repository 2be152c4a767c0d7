// The own avatar moved and each change of motion reported, click-to-move and follow; the
// other users' avatars built, played back and removed. A plain client plays the other user.
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives a running client through the Game harness while a second SmartFox client plays another
/// user, and checks avatar traffic in both directions. Enter logs in the host and the other user
/// and installs a listener that queues the other user's V.* extension responses in got. Next waits
/// for the head of that queue and formats it, and Quiet empties it and checks that nothing new
/// arrives. Send builds float-only extension requests from a key string paired with values, so the
/// other user can feed movement orders to the host. The tests compare those formatted messages, the
/// avatars' transforms and animations, and game.Screen.
/// </summary>
public class AvatarTests
{
    /// <summary>
    /// Ground level of the scene; every expected Y is built from it, for example G + 3 for an
    /// avatar three units up.
    /// </summary>
    private const float G = Scenes.GroundHeight;
    /// <summary>
    /// Filled by Enter's listener whenever other.ProcessEvents runs inside Next or Quiet; each
    /// entry also carries its command under the added cmd key.
    /// </summary>
    private readonly Queue<SFSObject> got = new Queue<SFSObject>();
    private Game game;
    /// <summary>
    /// The other user's plain client; its events are only delivered when ProcessEvents is called,
    /// which Next and Quiet do on each frame of game.Until.
    /// </summary>
    private SmartFox other;

    // The host (visiteur) and the other user log in, the host first unless told; the other's V.* messages are kept.
    private GameObject Enter(Game g, string name, bool hostFirst = true)
    {
        // game must be set first, because Host and game.Other both use the field.
        game = g;
        // With hostFirst false, the host logs in only after the other user is present, so the
        // host's V.C reaches that user and is kept by the filter below.
        GameObject me = hostFirst ? Host() : null;
        other = game.Other(name, name);
        other.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e =>
        {
            SFSObject p = (SFSObject)e.Params["params"];
            // The command name is copied into the payload, so Next can read it from the queued
            // object alone.
            p.PutUtfString("cmd", (string)e.Params["cmd"]);
            // (the host's V.C may reach the server after the other user has joined)
            if (p.GetUtfString("cmd").StartsWith("V.") && (p.GetUtfString("cmd") != "V.C" || !hostFirst)) got.Enqueue(p);
        });
        // me is null only when hostFirst is false; the host then enters here, after the listener
        // is in place.
        return me ?? Host();
    }

    private GameObject Host()
    {
        game.Login("visiteur", "visiteur");
        return game.EnterWorld();
    }

    // The next V.* message to the other user: "V.x" and its sorted keys but U, F, P, S and m.
    private string Next(out SFSObject p)
    {
        // Pumps the other client on each frame for up to 1000 frames, and fails with "no message"
        // if nothing arrived.
        Assert.True(game.Until(() => { other.ProcessEvents(); return got.Count > 0; }, 1000), "no message");
        p = got.Dequeue();
        // Only one-letter keys other than U, F, P, S and m are listed, sorted, so cmd drops out by
        // its length. For example, a V.D payload with U, X, Y, Z, A, B and C gives "V.D
        // A,B,C,X,Y,Z".
        return p.GetUtfString("cmd") + " " + string.Join(",", p.GetKeys().Where(k => k.Length == 1 && "UFPSm".IndexOf(k) < 0).OrderBy(k => k));
    }

    private string Next()
    {
        SFSObject p;
        return Next(out p);
    }

    // Lets frames pass; true when the other user got nothing.
    private bool Quiet(int frames)
    {
        // Earlier messages are dropped, so only the ones arriving during these frames count.
        got.Clear();
        // The condition never holds, so Until runs the full number of frames.
        game.Until(() => { other.ProcessEvents(); return false; }, frames);
        return got.Count == 0;
    }

    private void Send(string cmd, string keys, params float[] values)
    {
        SFSObject p = new SFSObject();
        // Keys and values pair by index, so values must be at least as long as keys. Send("V.D",
        // "XYZABC", 3, G, 0, 3, G, 5) puts X=3, Y=G, Z=0, A=3, B=G and C=5.
        for (int i = 0; i < keys.Length; i++)
        {
            p.PutFloat(keys[i].ToString(), values[i]);
        }
        other.Send(new ExtensionRequest(cmd, p));
    }

    private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f)
    {
        // A distance check is used instead of equality, because the avatar moves in per-frame
        // steps; the failure message shows both vectors.
        Assert.True(Vector3.Distance(expected, actual) <= tolerance, expected + " != " + actual);
    }

    private void Wait(System.Func<bool> condition)
    {
        // On timeout, the assertion message is game.Screen, the current text description of the
        // scene.
        Assert.True(game.Until(condition), game.Screen);
    }

    private GameObject Remote(string name)
    {
        // Remote avatars are found by the object name "Avatar" followed by the user name, for
        // example Avataradmin.
        Wait(() => GameObject.Find("Avatar" + name) != null);
        return GameObject.Find("Avatar" + name);
    }

    [Fact]
    public void OwnAvatarWalksRunsAndGoesWhereTheGroundIsTapped()
    {
        using (Game g = new Game())
        {
            GameObject me = Enter(g, "admin");
            game.Run("key UpArrow 50");
            // The key yields a V.M carrying the speed V and then a V.N carrying the stop position,
            // which lies 3 units along z from the origin.
            Assert.Equal("V.M V", Next());
            Assert.Equal("V.N X,Y,Z", Next());
            Near(new Vector3(0, G, 3), me.transform.position);
            game.Run("touch 50 100 598 500 300");
            SFSObject p;
            Assert.Equal("V.M V", Next(out p));
            Assert.Equal(3f, p.GetFloat("V"));
            Assert.Equal("V.N X,Y,Z", Next());
            Near(new Vector3(0, G, 9), me.transform.position);

            game.Run("click 744 733", "click 995 733", "press Annuler");
            // After these clicks and the cancel, no avatar message reaches the other user for 50
            // frames.
            Assert.True(Quiet(50));
            game.Run("click 600 300");
            // A ground click sends V.D with the start in X,Y,Z and the destination in A,B,C; the
            // start must be the current position (0, G, 9).
            Assert.Equal("V.D A,B,C,X,Y,Z", Next(out p));
            Near(new Vector3(0, G, 9), new Vector3(p.GetFloat("X"), p.GetFloat("Y"), p.GetFloat("Z")));
            Vector3 end = new Vector3(p.GetFloat("A"), p.GetFloat("B"), p.GetFloat("C"));
            Assert.Equal("walk", me.animation.CurrentName);
            // Arrival sends V.O, and the avatar must then stand within 0.1 of the destination and
            // play idle.
            Assert.Equal("V.O A,B,C,X,Y,Z", Next());
            Near(end, me.transform.position, 0.1f);
            Assert.Equal("idle", me.animation.CurrentName);
        }
    }

    [Fact]
    public void OthersAvatarIsBuiltMovedAndRemoved()
    {
        using (Game g = new Game())
        {
            // The host enters after guide, so the host's V.C is kept, and its S must be 0.
            Enter(g, "guide", false);
            SFSObject p;
            Assert.Equal("V.C A,B,C,R,V,X,Y,Z", Next(out p));
            Assert.Equal((byte)0, p.GetByte("S"));
            SFSObject answer = new SFSObject();
            // The V.J answer is addressed back with the U of the V.C. It places the avatar at (0,
            // G, 0) with B = 90, so the screen line reads heading 90 and Y is printed with two
            // decimals as 15.84.
            answer.PutInt("U", p.GetInt("U"));
            foreach (char k in "XYZABCVR") answer.PutFloat(k.ToString(), k == 'Y' ? G : k == 'B' ? 90 : 0);
            answer.PutBool("m", false);
            other.Send(new ExtensionRequest("V.J", answer));
            GameObject guide = Remote("guide");
            Assert.NotNull(guide.transform.FindChild("pCube1/Femme"));
            Assert.Contains("avatar Avatarguide tag=\"guide\" at (0.00, 15.84, 0.00) heading 90 animation=idle micro=muteMicro", game.Screen);

            // This is a V.D from (3, G, 0) to (3, G, 5); the screen must show the avatar at the
            // end point, with heading 0 and walking.
            Send("V.D", "XYZABC", 3, G, 0, 3, G, 5);
            Wait(() => game.Screen.Contains("Avatarguide tag=\"guide\" at (3.00, 15.84, 5.00) heading 0 animation=walk"));
            // Disconnecting the other client must remove its avatar line from the screen.
            other.Disconnect();
            Wait(() => !game.Screen.Contains("Avatarguide"));
        }
    }

    [Fact]
    public void RemoteAvatarPlaysBackEachOrderKind()
    {
        using (Game g = new Game())
        {
            Enter(g, "admin");
            // The other user, also named admin, announces itself at (0, G, 0); this builds
            // Avataradmin and gets a V.J back.
            Send("V.C", "XYZABCVR", 0, G, 0, 0, 0, 0, 0, 0);
            GameObject admin = Remote("admin");
            Assert.Equal("V.J A,B,C,R,V,X,Y,Z", Next());

            Send("V.M", "V", 3);
            // V = 3 selects the run animation, and 50 frames later the avatar has moved 6 units
            // along z.
            Wait(() => admin.animation.CurrentName == "run");
            Vector3 start = admin.transform.position;
            game.Run("wait 50");
            Near(start + new Vector3(0, 0, 6), admin.transform.position);
            // V.N puts the avatar at the given stop point and returns it to idle.
            Send("V.N", "XYZ", 0, G, 6);
            Wait(() => admin.animation.CurrentName == "idle");
            Near(new Vector3(0, G, 6), admin.transform.position);

            // V.K with R = 1 turns the avatar; after 50 more frames its heading is between 60 and
            // 62 degrees.
            Send("V.K", "R", 1);
            Wait(() => admin.transform.eulerAngles.y > 0);
            game.Run("wait 50");
            Assert.InRange(admin.transform.eulerAngles.y, 60, 62);
            // V.L sets the heading directly to B = 90.
            Send("V.L", "ABC", 0, 90, 0);
            Wait(() => Mathf.Abs(admin.transform.eulerAngles.y - 90) < 0.01f);

            // V = 5 climbs with the up animation, 3 units in 50 frames. V.M with X,Y,Z and V = 2
            // then hovers at that point, and V = -5 descends back to G.
            Send("V.M", "V", 5);
            Wait(() => admin.animation.CurrentName == "up");
            start = admin.transform.position;
            game.Run("wait 50");
            Near(start + new Vector3(0, 3, 0), admin.transform.position);
            Send("V.M", "XYZV", 0, G + 3, 6, 2);
            Wait(() => admin.animation.CurrentName == "flyingIdle");
            game.Run("wait 20");
            Near(new Vector3(0, G + 3, 6), admin.transform.position);
            Send("V.M", "V", -5);
            Wait(() => admin.animation.CurrentName == "down");
            game.Run("wait 60");
            Near(new Vector3(0, G, 6), admin.transform.position);

            // V.S snaps the avatar to (2, G, 2) with heading 180, checked to one decimal place.
            Send("V.S", "XYZABC", 2, G, 2, 0, 180, 0);
            Wait(() => admin.transform.position.x == 2);
            Near(new Vector3(2, G, 2), admin.transform.position);
            Assert.Equal(180, admin.transform.eulerAngles.y, 1);
        }
    }

    [Fact]
    public void EachChangeOfMotionSendsItsTransition()
    {
        using (Game g = new Game())
        {
            GameObject me = Enter(g, "admin");
            // vertical axis, horizontal axis: the messages they give.
            string[] steps =
            {
                "1 0: V.M V", "1 1: V.R R,X,Y,Z", "0 1: V.P X,Y,Z", "0 -1: V.K A,B,C,R", "1 -1: V.R A,B,C,V",
                "1 0: V.Q A,B,C", "-1 0: V.M V,X,Y,Z", "0 0: V.N X,Y,Z", "0 1: V.K R", "0 0: V.L A,B,C",
                "1 1: V.R R,V", "-1 -1: V.R A,B,C,R,V,X,Y,Z", "0 0: V.O A,B,C,X,Y,Z", "0 1: V.K R",
                "1 -1: V.R A,B,C,R,V", "-1 0: V.Q A,B,C,V,X,Y,Z", "1 1: V.R R,V,X,Y,Z", "0 -1: V.P A,B,C,R,X,Y,Z",
                "1 0: V.M A,B,C,V; V.Q A,B,C", "0 1: V.K R,X,Y,Z; V.P X,Y,Z", "0 0: V.L A,B,C",
            };
            // Each entry holds the Vertical and Horizontal axis values, then the messages expected
            // from that change, separated by "; " when a change sends more than one.
            foreach (string step in steps)
            {
                // Splitting on space and colon gives the two axis values in w[0] and w[1]; the
                // rest of the entry is only compared.
                string[] w = step.Split(' ', ':');
                Device.SetAxis("Vertical", float.Parse(w[0]));
                Device.SetAxis("Horizontal", float.Parse(w[1]));
                game.Run("wait 5");
                string sent = w[0] + " " + w[1] + ": " + Next();
                while (sent.Length < step.Length) sent += "; " + Next();
                Assert.Equal(step, sent);
            }

            // Against a wall: the pose once, then nothing while it does not change.
            me.transform.position = new Vector3(-132, G, -113);
            // Facing identity means forward is +z. The avatar stops about 1.5 beyond its start, at
            // z = -111.5, after one V.M and a single V.S, then stays silent for 20 frames.
            me.transform.rotation = Quaternion.identity;
            Device.SetAxis("Vertical", 1);
            Assert.Equal("V.M V", Next());
            Assert.Equal("V.S A,B,C,X,Y,Z", Next());
            Assert.True(Quiet(20));
            Near(new Vector3(-132, G, -111.5f), me.transform.position, 0.1f);
        }
    }

    [Fact]
    public void ClickToMoveIsRefusedFromTakeOffUntilLanding()
    {
        using (Game g = new Game())
        {
            GameObject me = Enter(g, "admin");
            // This touch takes the avatar off: two V.M messages, the second with a position, and
            // hovering above G + 2.5.
            game.Run("touch 50 989 543");
            Assert.Equal("V.M V", Next());
            Assert.Equal("V.M V,X,Y,Z", Next());
            Assert.Equal("flyingIdle", me.animation.CurrentName);
            Assert.True(me.transform.position.y > G + 2.5f);
            game.Run("click 600 300");
            // A click while airborne sends nothing.
            Assert.True(Quiet(20));
            // After the second touch and 5 frames the avatar is back at height G, to three
            // decimals, and the click then gives a V.D; the loop skips the messages before it.
            game.Run("touch 150 989 603", "wait 5", "click 600 300");
            Assert.Equal(G, me.transform.position.y, 3);
            while (Next() != "V.D A,B,C,X,Y,Z") { }

            // Up held, and a later finger elsewhere: still climbing.
            while (Next() != "V.O A,B,C,X,Y,Z") { }
            // Waiting for V.O means the click-to-move has ended before this touch starts; the
            // avatar must then climb above G + 2.5 again.
            game.Run("touch 50 989 543 600 300");
            Assert.True(me.transform.position.y > G + 2.5f);
        }
    }

    [Fact]
    public void FollowWalksToTheOtherAndRetargetsOnArrival()
    {
        using (Game g = new Game())
        {
            GameObject me = Enter(g, "admin");
            // The other user stands at (0, G, 8).
            Send("V.C", "XYZABCVR", 0, G, 8, 0, 0, 0, 0, 0);
            GameObject admin = Remote("admin");
            // Follow is started directly on the avatar manager for the remote user, not through
            // input.
            ConnectionManager.Instance.GetAvatarManager.Follow(ConnectionManager.Instance.GetSFSClient.LastJoinedRoom.GetUserByName("admin"));
            SFSObject p;
            while (Next(out p) != "V.D A,B,C,X,Y,Z") { }
            // The V.D sent for following targets the other user's position, so its end z, C, is 8.
            Assert.Equal(8, p.GetFloat("C"));
            Wait(() => Vector3.Distance(me.transform.position, admin.transform.position) < 0.1f);

            // A V.O moving the followed avatar to (6, G, 8) makes the host walk there too.
            Send("V.O", "XYZABC", 6, G, 8, 0, 0, 0);
            Wait(() => Vector3.Distance(me.transform.position, new Vector3(6, G, 8)) < 0.1f);

            // A movement key on the way ends the follow: the keys drive the avatar again.
            Send("V.O", "XYZABC", 6, G, 20, 0, 0, 0);
            // Once the avatar passes z = 10 on its way to z = 20, the down key ends the follow.
            // The first message that is not a V.D has V = -1, and the avatar ends below z = 10.
            Wait(() => me.transform.position.z > 10);
            game.Run("key DownArrow 25");
            while (Next(out p) == "V.D A,B,C,X,Y,Z") { }
            Assert.Equal(-1f, p.GetFloat("V"));
            Assert.True(me.transform.position.z < 10, me.transform.position.ToString());
        }
    }

    [Fact]
    public void SpawnBuildsOneAvatarPerUserAndAgainAfterLeaving()
    {
        using (Game g = new Game())
        {
            // Each V.C is answered to its sender; a second one builds nothing more.
            Enter(g, "admin");
            // Two identical V.C messages in a row are each answered with a V.J, but only one
            // Avataradmin object exists.
            Send("V.C", "XYZABCVR", 0, G, 0, 0, 0, 0, 0, 0);
            Send("V.C", "XYZABCVR", 0, G, 0, 0, 0, 0, 0, 0);
            Remote("admin");
            Assert.Equal("V.J A,B,C,R,V,X,Y,Z", Next());
            Assert.Equal("V.J A,B,C,R,V,X,Y,Z", Next());
            Assert.Equal(1, Player.AllObjects.Count(o => o.name == "Avataradmin"));

            SFSObject room = new SFSObject();
            room.PutUtfString("r", "visite-nef");
            // An R.A naming another room makes the other user leave, which removes the avatar.
            // Moving back to Arrivee and sending V.C must build it again.
            other.Send(new ExtensionRequest("R.A", room));
            Wait(() => GameObject.Find("Avataradmin") == null);
            room.PutUtfString("r", "Arrivee");
            other.Send(new ExtensionRequest("R.A", room));
            Send("V.C", "XYZABCVR", 0, G, 0, 0, 0, 0, 0, 0);
            Remote("admin");
        }
    }
}
