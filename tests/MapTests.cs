// The map, its points of interest and the avatar's marker.
using System.Linq;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;

public class MapTests
{
    [Fact]
    public void PorcheOnTheMapMovesTheAvatarThereForEveryone()
    {
        using (Game game = new Game())
        {
            game.Login("visiteur", "visiteur");
            GameObject avatar = game.EnterWorld();
            SmartFox other = game.Other("guide", "guide");
            SFSObject idle = null;
            // The guide's client keeps the parameters of the latest "V.O" message, which carries
            // the avatar's X, Y and Z.
            other.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e => { if ((string)e.Params["cmd"] == "V.O") idle = (SFSObject)e.Params["params"]; });
            // "a" opens the map, and the joystick is hidden while the map is open.
            game.Run("press a", "wait 2");
            Assert.Null(GameObject.Find("Joystick"));
            // Pressing P on the map closes it, brings back the joystick and moves the avatar to
            // the porch.
            game.Run("press P", "wait 2");
            Assert.False(MapManager.Instance.enabled);
            Assert.NotNull(GameObject.Find("Joystick"));
            Vector3 porche = new Vector3(21.75237f, 15.83552f, 87.89435f);
            Assert.Equal(porche, avatar.transform.position);
            // SmartFox queues the other client's events until ProcessEvents is called, so the
            // condition dispatches them on each check.
            Assert.True(game.Until(() => { other.ProcessEvents(); return idle != null; }));
            Assert.Equal(porche, new Vector3(idle.GetFloat("X"), idle.GetFloat("Y"), idle.GetFloat("Z")));
            other.Disconnect();
        }
    }

    [Fact]
    public void MarkerFollowsTheMapCalibration()
    {
        // Same offline entry as in LoginTests, so no server is involved in the marker's position.
        using (Game game = new Game("0.0.0.0\n1\n"))
        {
            Assert.True(game.UntilScreen("Mode hors ligne"));
            game.Run("press Homme");
            GameObject avatar = game.EnterWorld();
            game.Run("press a", "wait 2");
            // 1024x768: the map is 628 px high from y 80, 837.33 px wide from x 73.33 (ratio 628 / 768).
            float ratio = 628f / 768f;
            // The last MapIcon control is taken as the marker, and its centre is compared rather
            // than its corner.
            Rect marker = GUIFrame.Controls.Last(c => c.image == "MapIcon").rect;
            // Together with the checks below, map x is 290 + 2.1711347 × (31.75854 − z) in 768-px
            // units. At the starting z of 0 that is 290 + 68.95 = 358.95; × 0.8177 = 293.5, +
            // 73.333 ≈ 366.85 on screen.
            Assert.Equal(73.333f + (290 + 2.1711347f * 31.75854f) * ratio, marker.x + marker.width / 2, 2);
            // This position maps to (290, 629) in 768-px map units.
            avatar.transform.position = new Vector3(-144.0737f, Scenes.GroundHeight, 31.75854f);
            game.Run("wait 1");
            marker = GUIFrame.Controls.Last(c => c.image == "MapIcon").rect;
            Assert.Equal(73.333f + 290 * ratio, marker.x + marker.width / 2, 2);
            // y is measured down from the map's top edge at 80 px.
            Assert.Equal(80 + 629 * ratio, marker.y + marker.height / 2, 2);
            avatar.transform.position += new Vector3(0, 0, -1);
            game.Run("wait 1");
            // One unit less of z moves the marker right by 2.1711347 map units, which is about
            // 1.775 screen px at this ratio.
            Assert.Equal(2.1711347f * ratio, GUIFrame.Controls.Last(c => c.image == "MapIcon").rect.x - marker.x, 2);
        }
    }

    [Fact]
    public void MapClosesWithItsButtonAndStaysShutWhileAnObjectIsOpen()
    {
        using (Game game = new Game())
        {
            game.Login("visiteur", "visiteur");
            game.EnterWorld();
            game.Run("press a", "wait 2", "press CloseMap", "wait 2");
            Assert.False(MapManager.Instance.enabled);
            Assert.NotNull(GameObject.Find("Joystick"));
            // With an interactive object open, "a" must leave the map shut.
            InteractiveMenuManager.Instance.EnableInteractiveObject(GameObject.Find("StatueStGrat"));
            game.Run("press a", "wait 2");
            Assert.False(MapManager.Instance.enabled);
        }
    }
}
