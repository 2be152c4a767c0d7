// Guided visits (events) from the visit window, with their tour for the guide.
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

public class VisitTests
{
    // The commands and "a" values of the extension messages another user receives.
    private static List<string> Listen(SmartFox sfs)
    {
        List<string> got = new List<string>();
        // The handler runs only when ProcessEvents is called on sfs, which the callers do while
        // they wait.
        sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e =>
        {
            SFSObject p = (SFSObject)e.Params["params"];
            // Each entry is the command, plus a space and the "a" string when the parameters have
            // one, for example "P.B visite-choeur".
            got.Add(e.Params["cmd"] + (p.ContainsKey("a") ? " " + p.GetUtfString("a") : ""));
        });
        return got;
    }

    // Another user joins a room and shows its avatar there at x (the room's users create it).
    private static void JoinAt(SmartFox sfs, string room, float x)
    {
        SFSObject join = new SFSObject();
        join.PutUtfString("r", room);
        // The room name is sent under "r". The avatar is then shown at x, with 30 as the second
        // value.
        sfs.Send(new ExtensionRequest("R.A", join));
        Game.ShowAvatar(sfs, x, 30);
    }

    private static Vector3 Position(string name)
    {
        return GameObject.Find(name).transform.position;
    }

    [Fact]
    public void GuideCreatesOpensJoinsLeadsAndEndsAnEvent()
    {
        using (Game game = new Game())
        {
            SmartFox visitor = game.Other("visiteur", "visiteur");
            List<string> got = Listen(visitor);
            // received dispatches the visitor's queued events on each check until the wanted entry
            // appears.
            Func<string, bool> received = m => game.Until(() => { visitor.ProcessEvents(); return got.Contains(m); });
            game.Login("guide", "guide");
            GameObject avatar = game.EnterWorld();
            game.Run("press j");
            Assert.True(game.UntilScreen("\"Créer\""), game.Screen);
            // Créer and then Ouvrir. Opening the event makes the visitor receive "P.B" with the
            // room name.
            game.Run("press Créer");
            Assert.True(game.UntilScreen("\"Ouvrir\""), game.Screen);
            game.Run("press Ouvrir");
            Assert.True(received("P.B visite-choeur"));

            game.Click(GUIFrame.Controls.First(c => c.text == "Rejoindre"));
            // Joining is only done once the current event's tour is ready. The guide is placed on
            // the room's "Spawn" + room-name object.
            Assert.True(game.Until(() => VisitWindow.currentEvent != null && VisitWindow.currentEvent.IsReady()));
            Assert.Equal("visite-choeur", ConnectionManager.Instance.GetSFSClient.LastJoinedRoom.Name);
            Assert.Equal(Position("Spawnvisite-choeur"), avatar.transform.position);
            // A second user is in the room while the guide leads the steps.
            JoinAt(visitor, "visite-choeur", 0);
            // ETAPES shows the tour, and GO moves the guide to the current step, the porch.
            game.Run("press ETAPES", "wait 2");
            Assert.Contains("\"Le porche\"", game.Screen);
            game.Run("press GO", "wait 2");
            Assert.Equal(new Vector3(21.75237f, 15.83552f, 87.89435f), avatar.transform.position);
            game.Run("press Suivant", "wait 2");
            Assert.Contains("\"La statue de saint Grat\"", game.Screen);
            // After going back to the porch, Réunir makes the visitor receive "A.M".
            game.Run("press Précédent", "wait 2", "press Réunir");
            Assert.Contains("\"Le porche\"", game.Screen);
            Assert.True(received("A.M"));

            game.Run("press VISITES", "wait 2");
            // Terminer ends the event. The visitor receives "P.C" with the room name, and the list
            // then keeps "Visite de la nef" but drops "Visite du choeur".
            game.Click(GUIFrame.Controls.First(c => c.text == "Terminer"));
            Assert.True(received("P.C visite-choeur"));
            Assert.True(game.Until(() => game.Screen.Contains("Visite de la nef") && !game.Screen.Contains("Visite du choeur")), game.Screen);
            visitor.Disconnect();
        }
    }

    [Fact]
    public void VisitorSeesEventEndsReturnsToTheNearestGuideAndQuits()
    {
        using (Game game = new Game())
        {
            game.Login("visiteur", "visiteur");
            GameObject avatar = game.EnterWorld();
            game.Run("press i");
            Assert.True(game.UntilScreen("Rejoindre"));
            // The end is a duration (01:00:00) for the first event, a date for the second.
            Assert.Contains("Se termine à " + new DateTime(2030, 6, 1, 11, 0, 0).ToString("d MMM yyyy à HH:mm:ss"), game.Screen);
            Assert.Contains("Se termine à " + new DateTime(2030, 12, 31, 16, 0, 0).ToString("d MMM yyyy à HH:mm:ss"), game.Screen);
            game.Run("press Rejoindre");
            // Rejoindre here must land in the room visite-nef.
            Assert.True(game.Until(() => VisitWindow.currentEvent != null && ConnectionManager.Instance.GetSFSClient.LastJoinedRoom.Name == "visite-nef"));

            SmartFox far = game.Other("admin", "admin"), near = game.Other("guide", "guide");
            // Two other users join at x 50 and at x 5. Retour au guide must take the avatar to the
            // guide's avatar, the one at x 5.
            JoinAt(far, "visite-nef", 50);
            JoinAt(near, "visite-nef", 5);
            Assert.True(game.Until(() => GameObject.Find("Avatarguide") != null && GameObject.Find("Avataradmin") != null));
            // "Retour au guide" is refused within 2 s of the last one, counted from the start.
            Assert.True(game.Until(() => Time.realtimeSinceStartup > 2, 5000));
            // Fermer closes the visit window before the button is pressed.
            game.Run("press Fermer", "press Retour au guide");
            Assert.True(game.Until(() => avatar.transform.position == Position("Avatarguide")));

            // Quitter leaves the event. The client goes back to the Arrivee room with no current
            // event, the avatar returns to SpawnPoint and the other users' avatars are removed.
            game.Run("press b", "wait 2", "press Quitter");
            Assert.True(game.Until(() => ConnectionManager.Instance.GetSFSClient.LastJoinedRoom.Name == "Arrivee" && VisitWindow.currentEvent == null), game.Screen);
            Assert.Equal(Position("SpawnPoint"), avatar.transform.position);
            Assert.Null(GameObject.Find("Avatarguide"));
            far.Disconnect();
            near.Disconnect();
        }
    }
}
