// The interactive objects' windows, filled from the posters file.
using UnityEngine;
using Xunit;

public class InteractiveObjectTests
{
    /// <summary>
    /// The prefix of every media address the window uses; the proxy in Game sends these requests to
    /// the test's server.
    /// </summary>
    private const string Posters = "http://virtual-visit.example/data/posters/";

    // Sends the avatar to the statue with the map, then taps the statue in the middle of the screen.
    private static void OpenStatue(Game game)
    {
        game.Login("visiteur", "visiteur");
        game.EnterWorld();
        // Twenty frames give the avatar time to reach the statue; the wait on the x tooltip shows
        // that the window is open.
        game.Run("press a", "wait 2", "press G", "wait 20", "click 512 384");
        Assert.True(game.UntilScreen("tooltip=\"x\""), game.Screen);
    }

    [Fact]
    public void TapOpensTheStatueWindowWithItsMedia()
    {
        using (Game game = new Game())
        {
            OpenStatue(game);
            // A tap on the statue switches to the zoom camera.
            Assert.True(GameObject.Find("ZoomCamera").camera.enabled);
            // The preview image has to be drawn, and then the full image.
            Assert.True(game.UntilScreen("image=\"" + Posters + "statue-preview.png\""), game.Screen);
            Assert.True(game.UntilScreen("image=\"" + Posters + "statue.png\""), game.Screen);
            // The whole media sequence runs inside Printed, so the console lines for the sound,
            // the movie and the popup are all captured.
            string printed = Game.Printed(() =>
            {
                game.Run("press x");
                Assert.True(game.UntilScreen("Histoire de saint Grat : Lecture"));
                game.Run("press y", "wait 2");
                Assert.Contains("Histoire de saint Grat : Pause", game.Screen);
                game.Run("press z", "wait 2");
                Assert.Contains("Histoire de saint Grat : Arrêt", game.Screen);
                game.Run("press La procession", "press En savoir plus");
            });
            // The sound clip that was played has 8000 samples.
            Assert.Contains("AudioSource.Play " + Posters + "saint-grat.wav samples=8000", printed);
            Assert.Contains("Handheld.PlayFullScreenMovie " + Posters + "procession.mp4", printed);
            Assert.Contains("Application.ExternalCall OpenPopup(" + Posters + "saint-grat.html, En savoir plus)", printed);
            game.Run("press Fermer", "wait 3");
            Assert.DoesNotContain("Statue de saint Grat", game.Screen);
            Assert.True(Camera.main.enabled);
            // Fermer brings the main camera back, clears the statue's audio clip and turns
            // rollover back on.
            Assert.Null(GameObject.Find("StatueStGrat").GetComponent<AudioSource>().clip);
            Assert.True(InteractiveMenuManager.Instance.EnableRollOver);
        }
    }

    [Fact]
    public void DragInsideTheWindowLeavesTheZoomCameraAndSoundEndsByItself()
    {
        using (Game game = new Game())
        {
            OpenStatue(game);
            Transform zoom = GameObject.Find("ZoomCamera").transform;
            Vector3 at = zoom.position;
            game.Run("touch 10 400 300 move 5 0");
            // A drag that starts inside the window must not move the zoom camera, while one that
            // starts at 600, 100 does.
            Assert.Equal(at, zoom.position);
            game.Run("touch 10 600 100 move 5 0", "press x");
            Assert.NotEqual(at, zoom.position);
            Assert.True(game.UntilScreen(": Lecture"));
            // After 51 frames with no input the sound shows as stopped.
            game.Run("wait 51");
            Assert.Contains(": Arrêt", game.Screen);
        }
    }

    [Fact]
    public void AnObjectMissingFromThePostersFileGetsAnEmptyWindow()
    {
        using (Game game = new Game())
        {
            game.Login("visiteur", "visiteur");
            game.EnterWorld();
            // An interactive object whose name the posters file lacks; the statue is opened and
            // closed first.
            GameObject other = new GameObject("Inconnu");
            other.AddComponent<InteractiveObject>();
            InteractiveMenuManager.Instance.EnableInteractiveObject(GameObject.Find("StatueStGrat"));
            Assert.True(game.UntilScreen("tooltip=\"x\""));
            game.Run("wait 20", "press Fermer", "wait 2");
            InteractiveMenuManager.Instance.EnableInteractiveObject(other);
            game.Run("wait 5");
            // Its window has only Fermer, with no player controls, and nothing is logged in
            // Player.Errors.
            Assert.DoesNotContain("PlayerPlay", game.Screen);
            Assert.Contains("Fermer", game.Screen);
            Assert.Empty(Player.Errors);
        }
    }
}
