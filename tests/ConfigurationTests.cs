// The configuration window (quality, volume kept in PlayerPrefs, FPS display).
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class ConfigurationTests
{
    /// <summary>
    /// Logs in, enters the world and opens the configuration window with c.
    /// </summary>
    private static void Enter(Game game)
    {
        game.Login("visiteur", "visiteur");
        game.EnterWorld();
        game.Run("press c", "wait 2");
    }

    [Fact]
    public void VolumeComesBackAfterARestartAndFpsAndQualityApply()
    {
        string prefs = Path.GetTempFileName();
        // A temporary PlayerPrefs file lets the volume carry over to the second Game and keeps it
        // away from other tests; the finally block clears the variable and deletes the file.
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", prefs);
        try
        {
            using (Game game = new Game())
            {
                Enter(game);
                // The slider is 150 px wide from x 592: 40 % at x 652.
                game.Run("press AUDIO", "click 652 299", "wait 2");
                // The volume is compared to four decimal places.
                Assert.Equal(0.4f, AudioListener.volume, 4);
                Assert.Contains("text=\"40%\"", game.Screen);
                // Turning the FPS display on and waiting 30 frames gives the HUD time to report.
                game.Run("press AUTRE", "press Oui", "press Appliquer", "wait 30");
                Assert.Contains("text HUDFPS \"50.00 FPS\"", game.Screen);
                game.Run("press c", "press AUTRE", "press Non", "press Appliquer", "wait 2");
                Assert.DoesNotContain("text HUDFPS", game.Screen);
                game.Run("press c", "press Supérieure", "press Appliquer", "wait 2");
                // Supérieure applies quality level 3.
                Assert.Equal(3, QualitySettings.GetQualityLevel());
            }
            using (Game game = new Game())
            {
                Enter(game);
                game.Run("press AUDIO", "wait 2");
                // The new session reads the same prefs file, so the volume is back at 0.4 without
                // a click.
                Assert.Equal(0.4f, AudioListener.volume, 4);
                Assert.Contains("text=\"40%\"", game.Screen);
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", null);
            File.Delete(prefs);
        }
    }

    [Fact]
    public void FermerClosesWithoutApplying()
    {
        using (Game game = new Game())
        {
            Enter(game);
            int quality = QualitySettings.GetQualityLevel();
            // Rollover stays off while the window is open; Fermer turns it back on without
            // applying the quality choice.
            Assert.False(InteractiveMenuManager.Instance.EnableRollOver);
            game.Run("press Supérieure", "press Fermer", "wait 2");
            Assert.False(InteractiveMenuManager.Instance.IsConfigOrVisitListActive());
            Assert.True(InteractiveMenuManager.Instance.EnableRollOver);
            Assert.Equal(quality, QualitySettings.GetQualityLevel());
        }
    }
}
