// The main scene: sign-in, the room-code keypad, remote settings and the statistics log.
using UnityEngine;
using Xunit;

public class MainSceneTests
{
    [Fact]
    public void SignInIsAskedOnceAndRemembered()
    {
        using Player player = new Player();
        player.cmd("onButtonClick login");
        Assert.True(player.shown("Main/ErrorTip"));
        Assert.False(player.shown("Mode"));
        player.cmd("type Alice");
        player.cmd("onButtonClick login");
        Assert.False(player.shown("Main"));
        Assert.True(player.shown("Mode"));
        player.host = new Host();
        player.run(0.1f);
        Assert.False(player.shown("Main"));
        Assert.True(player.shown("Mode"));
    }
}
