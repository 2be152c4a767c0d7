// Logging in and entering the world, with the login errors; leaving.
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

public class LoginTests
{
    [Fact]
    public void RegisteredUserEntersAtSpawnPointWithLevelAndSex()
    {
        using (Game game = new Game())
        {
            game.Login("guide", "guide");
            GameObject avatar = game.EnterWorld();
            // The avatar must start exactly at the SpawnPoint object's position.
            Assert.Equal(GameObject.Find("SpawnPoint").transform.position, avatar.transform.position);
            // The user variable "i" holds the authorization level and "S" holds the sex as a byte.
            // The value 1 is the same one that choosing "Femme" gives in
            // AccountWithoutAvatarChoosesOneAndEnters.
            var me = ConnectionManager.Instance.GetSFSClient.MySelf;
            Assert.Equal(AuthorizationLevel.GUIDE, (AuthorizationLevel)me.Properties["i"]);
            Assert.Equal((byte)1, me.Properties["S"]);
            Assert.True(game.UntilScreen("style=BoutonAdmin"));
            // A guide gets a VoiceChat object. In GuestEntersWithoutVoiceChat a guest gets none.
            Assert.NotNull(GameObject.Find("VoiceChat"));
        }
    }

    [Fact]
    public void GuestEntersWithoutVoiceChat()
    {
        using (Game game = new Game())
        {
            // The guest button must be on screen before it is pressed.
            Assert.True(game.UntilScreen("Invité"));
            game.Run("press Invité");
            game.EnterWorld();
            Assert.Equal(AuthorizationLevel.GUEST, (AuthorizationLevel)ConnectionManager.Instance.GetSFSClient.MySelf.Properties["i"]);
            Assert.Null(GameObject.Find("VoiceChat"));
            Assert.True(game.UntilScreen("style=VisitList"));
        }
    }

    [Fact]
    public void BadPasswordIsRefused()
    {
        using (Game game = new Game())
        {
            game.Login("admin", "faux");
            Assert.True(game.UntilScreen("Compte ou mot de passe incorrect."));
            // A refused login leaves the client in the LoginScreen scene.
            Assert.Equal("LoginScreen", Application.loadedLevelName);
        }
    }

    [Fact]
    public void AccountWithoutAvatarChoosesOneAndEnters()
    {
        using (Game game = new Game())
        {
            game.Login("nouveau", "nouveau");
            // An account with no avatar is sent to the avatar choice before it can enter the
            // world.
            Assert.True(game.UntilScreen("Choisissez votre avatar."));
            game.Run("press Femme");
            game.EnterWorld();
            Assert.Equal((byte)1, ConnectionManager.Instance.GetSFSClient.MySelf.Properties["S"]);
        }
    }

    [Fact]
    public void RefusedConnectionGivesOfflineModeAndOfflineEntry()
    {
        using (Game game = new Game("localhost\n1\n"))
        {
            // When the connection fails, the login screen offers offline mode along with the same
            // avatar choice.
            Assert.True(game.UntilScreen("Mode hors ligne"));
            game.Run("press Femme");
            GameObject avatar = game.EnterWorld();
            // Offline the avatar is named just "Avatar". Online avatars carry the user name, as
            // Avatarguide does in VisitTests.
            Assert.Equal("Avatar", avatar.name);
            // A null extension manager shows that no server session was set up.
            Assert.Null(ConnectionManager.Instance.GetExtensionManager);
        }
    }

    [Fact]
    public void DisconnectPopupReturnsToLoginAndLogsInAgain()
    {
        using (Game game = new Game())
        {
            game.Login("visiteur", "visiteur");
            game.EnterWorld();
            // "b" opens the disconnect popup and OK confirms it. The wait lets the popup appear
            // before OK is pressed.
            game.Run("press b", "wait 2", "press OK");
            Assert.True(game.UntilScreen("Mot de passe"));
            Assert.Equal("LoginScreen", Application.loadedLevelName);
            // The first session's avatar must be gone before the same user logs in again.
            Assert.Empty(GameObject.FindGameObjectsWithTag("Player"));
            game.Login("visiteur", "visiteur");
            game.EnterWorld();
        }
    }

    [Fact]
    public void KickedUserReturnsToLoginAndLogsInAgain()
    {
        using (Game game = new Game())
        {
            game.Login("visiteur", "visiteur");
            game.EnterWorld();
            // A second client, logged in as admin, kicks the user with "A.K", giving the user name
            // under "N".
            SmartFox admin = game.Other("admin", "admin");
            SFSObject kick = new SFSObject();
            kick.PutUtfString("N", "visiteur");
            admin.Send(new ExtensionRequest("A.K", kick));
            // The kicked client must fall back to the LoginScreen scene and must still be able to
            // log in again.
            Assert.True(game.Until(() => Application.loadedLevelName == "LoginScreen"));
            game.Login("visiteur", "visiteur");
            game.EnterWorld();
            admin.Disconnect();
        }
    }

    [Fact]
    public void LostServerShowsTheLostConnectionScreen()
    {
        using (Game game = new Game())
        {
            game.Login("visiteur", "visiteur");
            game.EnterWorld();
            // Stopping the server mid-session must bring up the lost-connection message. If it
            // does not, game.Screen is shown as the failure text.
            game.Server.Stop();
            Assert.True(game.UntilScreen("Connexion au serveur perdue."), game.Screen);
        }
    }
}
