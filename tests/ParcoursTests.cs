// Self-guided tours (ParcoursManager), and the tour rules (Parcours) that they and the guided visits share.
using System.Linq;
using UnityEngine;
using Xunit;

public class ParcoursTests
{
    /// <summary>
    /// The porch position is the same one MapTests and VisitTests use. The tour's first spoken step
    /// moves the avatar here.
    /// </summary>
    private static readonly Vector3 Porche = new Vector3(21.75237f, 15.83552f, 87.89435f);

    [Fact]
    public void VisitorFollowsATourStepByStep()
    {
        using (Game game = new Game())
        {
            game.Login("visiteur", "visiteur");
            GameObject avatar = game.EnterWorld();
            // "d" opens the tour list. "Commencer" is then clicked through its control.
            game.Run("press d");
            Assert.True(game.UntilScreen("Du porche à la croix"), game.Screen);
            game.Click(GUIFrame.Controls.First(c => c.text == "Commencer"));
            AudioSource sound = ParcoursManager.Instance.GetComponent<AudioSource>();
            // Starting the tour plays the step's sound. The clip's name begins with the step's
            // sound URL.
            Assert.True(game.Until(() => sound.isPlaying), game.Screen);
            Assert.StartsWith("http://virtual-visit.example/data/sons/porche.wav", sound.clip.name);
            Assert.Equal(Porche, avatar.transform.position);
            Assert.Contains("Le porche ouvre la cathédrale sur la place.", game.Screen);

            // Two presses of Suivant reach the last step, and after the long wait its sound must
            // have stopped.
            game.Run("press Suivant", "press Suivant", "wait 20");
            Assert.Contains("La croix marque la fin du parcours.", game.Screen);
            Assert.False(sound.isPlaying);
            // Suivant on the last step wraps round to the first one: the porch sound plays again
            // and the avatar is back at the porch.
            game.Run("press Suivant");
            Assert.True(game.Until(() => sound.isPlaying));
            Assert.Contains("\"Le porche\"", game.Screen);
            Assert.Equal(Porche, avatar.transform.position);

            game.Run("press Fermer", "wait 2");
            // Once the window is closed, a point where it stood no longer counts as inside it.
            Assert.False(ParcoursManager.Instance.IsPositionInsideTheWindow(new Vector2(100, 200)));
            Assert.False(sound.isPlaying);
        }
    }

    [Fact]
    public void StepsWithoutTargetAreDroppedSoundLinksGetTheirSuffixAndTheCursorGoesRound()
    {
        using (Game game = new Game())
        {
            Assert.True(game.UntilScreen("Mot de passe"));
            // Tour 3 is built and loaded directly, without the UI. IsReady is polled until the
            // load finishes.
            Parcours tour = new Parcours(3, "", "", false);
            tour.Load();
            Assert.True(game.Until(() => tour.IsReady()));
            Assert.Equal("La croix", tour.CurrentStep.Name);
            // The loaded sound link keeps its query string and gets ".mp3" appended after it.
            Assert.Equal("http://virtual-visit.example/data/sons/croix.wav?etape=2&lol=5.mp3", tour.CurrentStep.Url);
            // Going back from the first step, "La croix", wraps round to the last step, "Le
            // porche". That step has an empty URL, so no sound is attached to it.
            tour.PreviousStep(false);
            Assert.True(tour.IsCurrentStepLast());
            Assert.Equal("Le porche", tour.CurrentStep.Name);
            Assert.Equal("", tour.CurrentStep.Url);
            // Going forward from the last step wraps round to the first.
            tour.NextStep(false);
            Assert.True(tour.IsCurrentStepFirst());
        }
    }
}
