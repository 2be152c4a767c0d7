// The ping timer measures the server's U.D answer while the user is in a room; promotion by an admin (U.B).
using System;
using System.Reflection;
using Xunit;

public class KeepAliveTests
{
    /// <summary>
    /// Reads a private instance field by reflection, so the test can watch ping state that has no
    /// public accessor. A wrong or renamed field name makes GetField return null, and the call then
    /// throws instead of failing an assertion.
    /// </summary>
    private static object Field(object o, string name)
    {
        return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    [Fact]
    public void PingIsSentInTheRoomAndAnswered()
    {
        using (Game game = new Game())
        {
            game.Login("visiteur", "visiteur");
            game.EnterWorld();
            // The object in the extension manager's "uem" field holds the ping state that is read
            // below.
            object users = Field(ConnectionManager.Instance.GetExtensionManager, "uem");
            // Both parts are needed. A pingSendTime that is no longer default shows that a ping
            // went out, and pingOK shows that the answer came back. The wait is given 5000 as its
            // limit.
            Assert.True(game.Until(() => (DateTime)Field(users, "pingSendTime") != default(DateTime) && (bool)Field(users, "pingOK"), 5000), "no ping answered");
        }
    }

    [Fact]
    public void VisitorPromotedToGuideGetsTheAdminButton()
    {
        using (Game game = new Game())
        {
            game.Login("visiteur", "visiteur");
            game.EnterWorld();
            Assert.True(game.UntilScreen("style=VisitList"), game.Screen);
            // Promoting the user while they are in the world must swap the visit list for the
            // admin button, with no new login.
            game.Server.Promote("visiteur", "GUIDE");
            Assert.True(game.UntilScreen("style=BoutonAdmin"), game.Screen);
            Assert.DoesNotContain("style=VisitList", game.Screen);
        }
    }
}
