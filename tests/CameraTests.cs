// The follow camera (drag, pinch) and the zoom camera on the cathedral; the intro.
using UnityEngine;
using Xunit;

public class CameraTests
{
    /// <summary>
    /// Measures from the main camera to the target of its follow component; every zoom check below
    /// compares this value, so a pinch has to change it.
    /// </summary>
    private static float Distance(Camera main)
    {
        return Vector3.Distance(main.transform.position, main.GetComponent<CameraAlvilorQuiRessembleARien>().target.position);
    }

    [Fact]
    public void DragTurnsPinchZoomsAndTheCathedralZoomHandsBack()
    {
        using (Game game = new Game())
        {
            game.Login("visiteur", "visiteur");
            game.EnterWorld();
            Camera main = Camera.main;
            Vector3 forward = main.transform.forward;
            // For unit forward vectors a change of more than 0.3 is a turn of about 17 degrees
            // (2·asin(0.15)), so a small drift would not pass.
            game.Run("touch 20 600 100 move 5 0");
            Assert.True(Vector3.Distance(forward, main.transform.forward) > 0.3f);
            float distance = Distance(main);
            // The two touches step in opposite x directions, away from each other, and the camera
            // must back off by more than one unit.
            game.Run("touch 10 400 300 600 300 move -5 0 5 0");
            Assert.True(Distance(main) > distance + 1);
            // Within the avatar's bounds, 1 to 20.
            game.Run("touch 40 300 300 700 300 move -5 0 5 0");
            // Precision 2 compares to two decimal places, so the distance has to sit on the upper
            // bound and not just near it.
            Assert.Equal(20, Distance(main), 2);
            game.Run("touch 60 200 300 800 300 move 5 0 -5 0");
            // Moving the touches toward each other brings the camera down to the lower bound of 1.
            Assert.Equal(1, Distance(main), 2);
            game.Run("press g", "wait 3");
            Assert.False(main.enabled);
            Assert.True(GameObject.Find("ZoomCamera").camera.enabled);
            // The zoom camera must sit 180 units from the cathedral centre, compared to one
            // decimal place; h then hands control back to the main camera.
            Assert.Equal(180, Vector3.Distance(GameObject.Find("ZoomCamera").transform.position, GameObject.Find("CentreCathedrale").transform.position), 1);
            game.Run("press h", "wait 3");
            Assert.True(main.enabled);
            Assert.False(GameObject.Find("ZoomCamera").camera.enabled);
        }
    }

    [Fact]
    public void IntroCameraHandsOverOnATouch()
    {
        using (Game game = new Game())
        {
            game.Login("visiteur", "visiteur");
            // Unlike EnterWorld this waits without pressing Space, so the intro is still playing.
            Assert.True(game.Until(() => Application.loadedLevelName == "Arrivee" && GameObject.FindGameObjectsWithTag("Player").Length > 0));
            game.Run("wait 5");
            Assert.True(GameObject.Find("IntroCamera").camera.enabled);
            // Camera.main stays null while only the intro camera renders.
            Assert.Null(Camera.main);
            Assert.False(InteractiveMenuManager.Instance.enabled);
            game.Run("click 500 300", "wait 2");
            // After the click the intro camera object can no longer be found, and the menus and
            // chat are enabled.
            Assert.Null(GameObject.Find("IntroCamera"));
            Assert.NotNull(Camera.main);
            Assert.True(InteractiveMenuManager.Instance.enabled);
            Assert.True(ChatManager.Instance.enabled);
        }
    }

    [Fact]
    public void IntroEndsWithItsAnimations()
    {
        // This address text gives offline mode, so the avatar is chosen with Femme and there is no
        // login.
        using (Game game = new Game("0.0.0.0\n1\n"))
        {
            Assert.True(game.UntilScreen("Mode hors ligne"));
            game.Run("press Femme");
            Assert.True(game.Until(() => GameObject.Find("IntroCamera") != null));
            // With no input the intro has to last more than 400 frames and then end within the
            // next 100; each frame is a Host step plus a 2 ms sleep.
            Assert.False(game.Until(() => Camera.main != null, 400));
            Assert.True(game.Until(() => Camera.main != null, 100));
            Assert.True(InteractiveMenuManager.Instance.enabled);
        }
    }
}
