// Public, private and group chat, admin commands, moderation; the host is one user,
// the others are plain clients that show their avatar to the room (so the host lists them).
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

public class ChatTests
{
    /// <summary>
    /// The extra clients; their listeners only fire when ProcessEvents is called, which the local
    /// Until does every frame.
    /// </summary>
    private readonly List<SmartFox> others = new List<SmartFox>();
    /// <summary>
    /// Every extension message that any extra client gets, in arrival order; Got searches it and
    /// prints it all when a wait fails.
    /// </summary>
    private readonly List<string> got = new List<string>();
    /// <summary>
    /// The latest params for each "name cmd" pair; a later message of the same kind replaces the
    /// earlier one, and the group test reads its ids from here.
    /// </summary>
    private readonly Dictionary<string, SFSObject> last = new Dictionary<string, SFSObject>();

    /// <summary>
    /// A missing key gives an empty string, so a message with no O is noted as "visiteur D.E :
    /// text", with nothing before the colon.
    /// </summary>
    private static string Text(SFSObject p, string key)
    {
        try
        {
            return p.ContainsKey(key) ? p.GetUtfString(key) : string.Empty;
        }
        catch (InvalidCastException)
        {
            // Voice packets (M.C) carry their sound under M as bytes.
            return string.Empty;
        }
    }

    // Logs in name (password = name) and sends V.C; each extension message it gets is noted as
    // "name cmd sender: message".
    private SmartFox Appear(Game game, string name, float x = 0)
    {
        SmartFox sfs = game.Other(name, name);
        sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e =>
        {
            SFSObject p = (SFSObject)e.Params["params"];
            got.Add(name + " " + e.Params["cmd"] + " " + Text(p, "O") + ": " + Text(p, "M"));
            last[name + " " + e.Params["cmd"]] = p;
        });
        // The avatar is placed at x on the ground with z 0, and the wait that follows makes sure
        // the host has listed the user before the test goes on.
        Game.ShowAvatar(sfs, x, 0);
        others.Add(sfs);
        Assert.True(game.UntilScreen("style=MenuUser text=\"" + name + "\""), game.Screen);
        return sfs;
    }

    /// <summary>
    /// Without pumping the others' events here, got and last would never fill and a disconnect
    /// would never be seen.
    /// </summary>
    private bool Until(Game game, Func<bool> condition)
    {
        return game.Until(() => { others.ForEach(o => o.ProcessEvents()); return condition(); });
    }

    private void Got(Game game, string line)
    {
        Assert.True(Until(game, () => got.Contains(line)), string.Join("\n", got));
    }

    /// <summary>
    /// The first TextField drawn is the chat input; enter sends the line, and two frames let it go
    /// out.
    /// </summary>
    private static void Say(Game game, string text)
    {
        game.Click(GUIFrame.Controls.First(c => c.kind == "TextField"));
        game.Run("type " + text, "enter", "wait 2");
    }

    private static DrawnControl Control(string text)
    {
        // Takes the last control drawn with this text, so when a text appears twice the later one
        // is used.
        return GUIFrame.Controls.Last(c => c.text == text);
    }

    private static void UserMenu(Game game, string name, string option)
    {
        // Clicks the user's entry in the list, then presses the menu option by its label.
        game.Click(GUIFrame.Controls.First(c => c.style == "MenuUser" && c.text == name));
        game.Run("wait 2", "press " + option, "wait 2");
    }

    private static Game Enter(string name)
    {
        // The name is also the password; the caller owns the Game and must dispose of it.
        Game game = new Game();
        game.Login(name, name);
        game.EnterWorld();
        return game;
    }

    [Fact]
    public void PublicLinesShowWithTheSenderAndSystemLinesWithout()
    {
        using (Game game = Enter("visiteur"))
        {
            SmartFox guide = Appear(game, "guide");
            Say(game, "Bonjour à tous");
            // A public line reaches the others as D.E with the host's name as sender.
            Got(game, "guide D.E visiteur: Bonjour à tous");
            Assert.True(game.UntilScreen("text=\"Bonjour à tous\""));

            SFSObject admin = new SFSObject();
            admin.PutUtfString("M", "Fermeture à 18h");
            guide.Send(new ExtensionRequest("A.A", admin));
            Assert.True(game.UntilScreen("text=\"Fermeture à 18h\""));
            List<string> texts = GUIFrame.Controls.Select(c => c.text).ToList();
            // The system line has to come right after the previous line's text among the drawn
            // controls, with no sender control between them.
            Assert.Equal("Bonjour à tous", texts[texts.IndexOf("Fermeture à 18h") - 1]);

            // A tap on a line's link opens that link only.
            SFSObject link = new SFSObject();
            link.PutUtfString("M", "http://virtual-visit.example/un");
            guide.Send(new ExtensionRequest("D.E", link));
            // The same object is reused, so this overwrites M before the second send.
            link.PutUtfString("M", "http://virtual-visit.example/deux");
            guide.Send(new ExtensionRequest("D.E", link));
            Assert.True(game.UntilScreen("text=\"http://virtual-visit.example/deux\""));
            // Printed captures the console during the click, and only the first link may appear in
            // it.
            string printed = Game.Printed(() => game.Click(Control("http://virtual-visit.example/un")));
            Assert.Contains("OpenPopup(http://virtual-visit.example/un, )", printed);
            Assert.DoesNotContain("deux", printed);
        }
    }

    [Fact]
    public void PrivateMessagesGoToAPrivateTabOnly()
    {
        using (Game game = Enter("visiteur"))
        {
            SmartFox guide = Appear(game, "guide");
            UserMenu(game, "guide", "Chat privé");
            Assert.Equal("TabSelected", Control("guide").style);
            Say(game, "Psst");
            // A private line goes out as D.F.
            Got(game, "guide D.F visiteur: Psst");
            Assert.True(game.UntilScreen("text=\"Psst\""));

            game.Run("press Public", "wait 2");
            // Once Public is selected, the private line is no longer drawn.
            Assert.DoesNotContain(GUIFrame.Controls, c => c.text == "Psst");
            SFSObject answer = new SFSObject();
            // p names the recipient of the private answer.
            answer.PutUtfString("p", "visiteur");
            answer.PutUtfString("M", "Oui ?");
            guide.Send(new ExtensionRequest("D.F", answer));
            // The private tab is marked new, and its message only shows once the tab is pressed.
            Assert.True(game.UntilScreen("style=TabNew text=\"guide\""));
            Assert.DoesNotContain(GUIFrame.Controls, c => c.text == "Oui ?");
            game.Run("press guide", "wait 2");
            Assert.Contains(GUIFrame.Controls, c => c.text == "Oui ?");
        }
    }

    [Fact]
    public void GroupMadeInTheWindowTalksAndShrinksWhenOneLeaves()
    {
        using (Game game = Enter("visiteur"))
        {
            Appear(game, "guide");
            SmartFox orateur = Appear(game, "orateur");
            game.Run("press Créer un groupe", "wait 2", "press guide", "press orateur", "press Créer", "wait 2");
            // Each invited member gets D.A from the host with an empty message; the tab name lists
            // the others and not the host.
            Got(game, "orateur D.A visiteur: ");
            Assert.True(game.UntilScreen("style=TabSelected text=\"guide, orateur, ...\""), game.Screen);
            Assert.DoesNotContain(GUIFrame.Controls, c => c.text == "Nouveau groupe");

            Say(game, "Salut le groupe");
            Got(game, "guide D.D visiteur: Salut le groupe");
            Got(game, "orateur D.D visiteur: Salut le groupe");

            SFSObject group = last["orateur D.A"], leave = new SFSObject();
            // G and J come from the D.A that orateur received, and D.G sends them back to leave
            // that group.
            leave.PutLong("G", group.GetLong("G"));
            leave.PutLong("J", group.GetLong("J"));
            orateur.Send(new ExtensionRequest("D.G", leave));
            Assert.True(game.UntilScreen("style=TabSelected text=\"guide, ...\""), game.Screen);
            game.Run("press x", "wait 2");
            // Closing the tab sends D.G with no sender and no text to the member who is left, and
            // Public is selected again.
            Got(game, "guide D.G : ");
            Assert.Equal("TabSelected", Control("Public").style);
        }
    }

    [Fact]
    public void NameDroppedOnAPrivateChatMakesItAGroup()
    {
        using (Game game = Enter("visiteur"))
        {
            Appear(game, "guide");
            Appear(game, "orateur");
            UserMenu(game, "guide", "Chat privé");
            DrawnControl name = GUIFrame.Controls.First(c => c.style == "MenuUser" && c.text == "orateur");
            // Starts the drag 10 px inside orateur's entry and drops it at 250, 150 while the
            // private chat with guide is open.
            game.Run(string.Format("drag {0} {1} 250 150", name.rect.x + 10, name.rect.y + 10), "wait 2");
            Got(game, "orateur D.A visiteur: ");
            Assert.True(game.UntilScreen("style=TabSelected text=\"guide, orateur, ...\""), game.Screen);
            Say(game, "Bienvenue");
            Got(game, "orateur D.D visiteur: Bienvenue");
        }
    }

    [Fact]
    public void AdminCommandsSendTheMessageMagnetFollowAndKick()
    {
        using (Game game = Enter("admin"))
        {
            SmartFox visiteur = Appear(game, "visiteur");
            // orateur stands at x 10, so following him shows as the host's x passing 2.
            Appear(game, "orateur", 10);
            Say(game, "/ADMIN_MESSAGE Fermeture à 18h");
            // An admin message reaches the others as D.E with no sender.
            Got(game, "visiteur D.E : Fermeture à 18h");
            Say(game, "/magnet");
            // The lower-case command still goes out as A.M.
            Got(game, "visiteur A.M : ");

            Say(game, "/FOLLOW personne");
            // A follow on an unknown name leaves the command as a chat line.
            Assert.True(game.UntilScreen("text=\"/FOLLOW personne\""));
            GameObject me = GameObject.FindGameObjectsWithTag("Player")[0];
            Say(game, "/FOLLOW orateur");
            Assert.True(game.Until(() => me.transform.position.x > 2), me.transform.position.ToString());

            Say(game, "/KICK visiteur");
            Assert.True(game.UntilScreen("text=\"visiteur s'est déconnecté.\""));
            // The host shows the disconnect line, and the kicked client really loses its
            // connection.
            Assert.True(Until(game, () => !visiteur.IsConnected));
        }
    }

    [Fact]
    public void AdminCommandsFromAVisitorAreSentAsText()
    {
        using (Game game = Enter("visiteur"))
        {
            SmartFox admin = Appear(game, "admin");
            Say(game, "/KICK admin");
            Got(game, "admin D.E visiteur: /KICK admin");
            Say(game, "/MAGNET");
            Got(game, "admin D.E visiteur: /MAGNET");
            // A visitor's commands go out as plain D.E text, never as A.M, and nobody is kicked.
            Assert.DoesNotContain(got, l => l.StartsWith("admin A.M"));
            Assert.True(admin.IsConnected);
        }
    }

    [Fact]
    public void UserListGivesAndTakesTheFloorAndEjects()
    {
        using (Game game = Enter("admin"))
        {
            SmartFox visiteur = Appear(game, "visiteur");
            // Before the floor is given, one Texture is drawn; giving it adds a second and taking
            // it back removes it.
            Assert.Single(GUIFrame.Controls, c => c.kind == "Texture");
            UserMenu(game, "visiteur", "Donner la parole");
            Assert.True(game.Until(() => GUIFrame.Controls.Count(c => c.kind == "Texture") == 2));
            UserMenu(game, "visiteur", "Retirer la parole");
            Assert.True(game.Until(() => GUIFrame.Controls.Count(c => c.kind == "Texture") == 1));
            UserMenu(game, "visiteur", "Ejecter");
            // After the eject only the host is counted in the room.
            Assert.True(game.UntilScreen("1 présent dans cet espace"));
            Assert.True(Until(game, () => !visiteur.IsConnected));
        }
    }

    [Fact]
    public void FloorGivenShowsTheMicrophoneButtonThatTransmits()
    {
        using (Game game = Enter("visiteur"))
        {
            SmartFox admin = Appear(game, "admin");
            Assert.DoesNotContain(GUIFrame.Controls, c => c.tooltip == TooltipType.MAXI_MICRO_OPEN);
            SFSObject user = new SFSObject();
            // U is the host's own user id, so the floor goes to the host and the MicroOff button
            // appears.
            user.PutInt("U", ConnectionManager.Instance.GetSFSClient.MySelf.Id);
            admin.Send(new ExtensionRequest("M.A", user));
            Assert.True(game.UntilScreen("style=MicroOff"));
            game.Run("press " + TooltipType.MAXI_MICRO_OPEN, "wait 2");
            Assert.True(VoiceChatRecorder.Instance.Transmit && ChatManager.Instance.IsMicroActive);
            Got(game, "admin M.D : ");
            // M.D carries m true to tell the others that the micro is open.
            Assert.True(last["admin M.D"].GetBool("m"));
            Assert.Contains("micro=openedMicro", game.Screen);
            Assert.Contains(GUIFrame.Controls, c => c.tooltip == TooltipType.MAXI_MICRO_CLOSE);
            admin.Send(new ExtensionRequest("M.B", user));
            // M.B takes the floor back: both micro buttons go and transmission stops.
            Assert.True(game.Until(() => !GUIFrame.Controls.Any(c => c.style == "MicroOn" || c.style == "MicroOff")));
            Assert.False(VoiceChatRecorder.Instance.Transmit || ChatManager.Instance.IsMicroActive);
        }
    }

    [Fact]
    public void GroupNamesSkipMeAndCutAtThirtyCharacters()
    {
        using (Game game = Enter("visiteur"))
        {
            // GetName leaves out the logged-in user's name, keeps the first word of each other
            // name and ends with ", ..."; that is why a Game session is needed.
            Assert.Equal("Jean, Marie, ...", new GroupChat(new[] { "Jean Dupont", "visiteur", "Marie" }, 1, 2).GetName());
            Assert.Equal("Anne, ...", new GroupChat(new[] { "Anne Martin", "visiteur" }, 1, 2).GetName());
            // "Alexandre, Bernadette, Clément" is exactly 30 characters; adding Denis would make
            // 37, so he is left out.
            Assert.Equal("Alexandre, Bernadette, Clément, ...", new GroupChat(new[] { "Alexandre", "Bernadette", "Clément", "Denis" }, 1, 2).GetName());

            GroupChat group = new GroupChat(new[] { "guide", "orateur", "admin" }, 1, 2);
            Assert.False(group.RemoveUser("orateur"));
            Assert.Equal("guide, admin, ...", group.GetName());
            Assert.False(group.RemoveUser("guide"));
            Assert.True(group.RemoveUser("admin"));
            Assert.True(new GroupChat(new[] { "guide", "admin" }, 1, 2).RemoveUser("visiteur"));

            GroupChat chat = new GroupChat("guide");
            Assert.True(chat.isPrivateChat("guide"));
            Assert.Equal("guide", chat.GetName());
            // AddUser with new ids turns the private chat into a group with those ids.
            chat.AddUser("orateur", 3, 4);
            Assert.True(chat.Is(3, 4));
            Assert.False(chat.isPrivateChat("guide"));
            Assert.Equal("guide, orateur, ...", chat.GetName());
        }
    }
}
