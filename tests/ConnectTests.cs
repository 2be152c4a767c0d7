// Connecting, or offline mode when there is no usable server address.
using Xunit;

public class ConnectTests
{
    private const string Offline = "Mode hors ligne";

    [Fact]
    public void ServerAddressFileGivesTheLoginForm()
    {
        // Without a serverIp no address file is written, so the server's own address gives the
        // login form and a connected client.
        using (Game game = new Game())
        {
            Assert.True(game.UntilScreen("Mot de passe"));
            Assert.True(ConnectionManager.Instance.GetSFSClient.IsConnected);
        }
    }

    /// <summary>
    /// Each of these address texts gives offline mode and leaves no SmartFox client.
    /// </summary>
    [Theory]
    [InlineData("127.0.0.1\n")]
    [InlineData("0.0.0.0\n9933\n")]
    public void UnusableAddressFileGivesOfflineMode(string serverIp)
    {
        using (Game game = new Game(serverIp))
        {
            Assert.True(game.UntilScreen(Offline), game.Screen);
            Assert.Null(ConnectionManager.Instance.GetSFSClient);
        }
    }
}
