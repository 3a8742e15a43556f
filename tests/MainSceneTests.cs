// The main scene: sign-in, remote settings, the statistics log and the room-code and LAN matches.
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class MainSceneTests
{
    [Fact]
    public void SignInIsAskedOnceAndRemembered()
    {
        using Player player = new Player();
        // The Player is made without a nickname, so no PlayerPrefs file is written and sign-in is
        // still needed; a login before any name is typed is expected to show the error tip and not
        // open Mode.
        player.cmd("onButtonClick login");
        Assert.True(player.shown("Main/ErrorTip"));
        Assert.False(player.shown("Mode"));
        player.cmd("type Alice");
        player.cmd("onButtonClick login");
        Assert.False(player.shown("Main"));
        Assert.True(player.shown("Mode"));
        // A new Host on the same data folder (GOBANG_DATA is still set by the Player constructor)
        // acts as a restart; after its first frames, Mode must be open at once, so the typed
        // nickname has to have been saved.
        player.host = new Host();
        player.run(0.1f);
        Assert.False(player.shown("Main"));
        Assert.True(player.shown("Mode"));
    }

    [Fact]
    public void PoweredByComesFromTheRemoteSettings()
    {
        using Player player = new Player("Alice");
        // OBBEREL_CONFIG is not set yet, so this is the label expected without remote settings.
        Assert.Equal("Powered by Nanolink", player.text("PoweredBy"));
        string settings = Path.Combine(player.data, "settings.txt");
        File.WriteAllText(settings, "updateGame=0\n");
        // The variable is process-wide and tests run one after another in this process, so the
        // finally block clears it; otherwise later tests would read this file.
        Environment.SetEnvironmentVariable("OBBEREL_CONFIG", settings);
        try
        {
            player.host = new Host();
            player.run(0.1f);
            Assert.Equal("", player.text("PoweredBy"));
            Assert.True(player.shown("Mode"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("OBBEREL_CONFIG", null);
        }
    }

    [Fact]
    public void ANewerPeerShowsTheUpdateNoticeOnlyWhenTheSettingsAskForIt()
    {
        // The file goes in the temp folder rather than a player's data folder because it must
        // exist before the Player is built.
        string settings = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        File.WriteAllText(settings, "updateGame=1\nupdateInfo=Version 3 is out\n");
        Environment.SetEnvironmentVariable("OBBEREL_CONFIG", settings);
        // Config.gameVersion is static state of this process only; the peer runs in its own
        // process and does not see it. The finally block sets it to 2.
        Config.gameVersion = 1;
        try
        {
            using Player me = new Player("Alice", true);
            using Peer bob = me.peer("Bob");
            me.pair(bob);
            Assert.True(me.shown("Buttom/GameUpdateInfo"));
            Assert.Equal("Version 3 is out", me.text("Buttom/GameUpdateInfo"));
            Assert.Equal(19, InputManager.sizeX);
            // One stone is played, so the first match is under way before both sides leave.
            me.play(bob, 3, 3);
            // The file is rewritten with updateGame=0 before the second pairing, and the notice is
            // then expected to be hidden, so the setting must be read again for that match.
            File.WriteAllText(settings, "updateGame=0\nupdateInfo=Version 3 is out\n");
            bob.cmd("onButtonClick main");
            bob.cmd("wait 0.5");
            me.cmd("onButtonClick main");
            me.pair(bob);
            Assert.False(me.shown("Buttom/GameUpdateInfo"));
        }
        finally
        {
            Config.gameVersion = 2;
            Environment.SetEnvironmentVariable("OBBEREL_CONFIG", null);
        }
    }

    [Fact]
    public void TheStatisticsLogFollowsTheSessionAndTheMatches()
    {
        using Player player = new Player("Alice");
        // The object is taken before the clicks. Because a destroyed object compares equal to
        // null, the later check fails if the scene changes destroyed it.
        GameObject logger = GameObject.Find("AppLogger");
        player.cmd("pause");
        player.cmd("resume");
        player.cmd("onButtonClick level");
        player.cmd("onButtonClick makeSureGiveUp");
        player.cmd("onButtonClick main");
        Assert.True(logger != null);
        player.cmd("back");
        // A fixed 20-character prefix is cut from each line, so only the rest is compared; each
        // line must be at least that long.
        string[] log = Array.ConvertAll(File.ReadAllLines(Path.Combine(player.data, "AppLogger.log")), l => l.Substring(20));
        // The first ten lines must match in exactly this order.
        Assert.Equal(new[] { "onStart", "init YOUR_APP_KEY TapTap", "onEnd", "onStart", "onEvent winRate/0 @last", "setStatus winRate 0 False",
            "onSubStart PVP-Level-8", "onEvent winRate/0 @last", "setStatus winRate 0 False", "onSubEnd PVP-Level-8" }, log[..10]);
        // The onExit from the back command only has to appear somewhere after those ten lines.
        Assert.Contains("onExit", log[10..]);
    }

    [Fact]
    public void AFourDigitRoomCodeIsKeptAndPairsOnlyTheSameCode()
    {
        using Player me = new Player("Alice", true);
        using Peer bob = me.peer("Bob");
        using Peer carol = me.peer("Carol");
        // Carol waits in a match on 9999 before Alice starts; the final assertion checks that she
        // never pairs with Alice.
        foreach (string line in new[] { "onButtonClick cipher", "onNumClick 9", "onNumClick 9", "onNumClick 9", "onNumClick 9", "onButtonClick cipherMatch" })
            carol.cmd(line);
        me.cmd("onButtonClick cipher");
        Assert.True(me.shown("CipherWindows"));
        // Five digits are typed, but only the first four are expected in the four cipher slots.
        foreach (char digit in "12345")
            me.cmd("onNumClick " + digit);
        string list = "CipherWindows/CipherPanel/CipherList/Cipher";
        Assert.Equal("1234", me.text(list + 1) + me.text(list + 2) + me.text(list + 3) + me.text(list + 4));
        // "<" is expected to clear only the fourth slot. A cipherMatch with three digits must
        // leave the window open, and "c" must empty the first slot.
        me.cmd("onNumClick <");
        Assert.Equal("", me.text(list + 4));
        me.cmd("onButtonClick cipherMatch");
        Assert.True(me.shown("CipherWindows"));
        me.cmd("onNumClick c");
        Assert.Equal("", me.text(list + 1));
        // Bob types 4321 without pressing match; pair then sends cipherMatch to Bob first and to
        // Alice after.
        foreach (string line in new[] { "onButtonClick cipher", "onNumClick 4", "onNumClick 3", "onNumClick 2", "onNumClick 1" })
            bob.cmd(line);
        foreach (char digit in "4321")
            me.cmd("onNumClick " + digit);
        me.pair(bob, "onButtonClick cipherMatch");
        Assert.Equal("Bob", me.text("Header/AdversaryInfo/Nickname"));
        // PlayerPrefs is read in this process, where Alice's host runs, so it shows the code that
        // host stored.
        Assert.Equal("4321", PlayerPrefs.GetString("cipherStr"));
        Assert.Contains("onSubStart PVP-Cipher", me.log());
        // After leaving to main and opening the window again, the code 4321 is expected back in
        // the slots.
        me.cmd("onButtonClick main");
        me.cmd("onButtonClick cipher");
        Assert.Equal("4321", me.text(list + 1) + me.text(list + 2) + me.text(list + 3) + me.text(list + 4));
        me.cmd("onButtonClick closeCipherWindows");
        Assert.False(me.shown("CipherWindows"));
        // Carol's show output must not name Alice, so the two different codes never paired.
        Assert.DoesNotContain("Nickname: Alice", carol.show());
    }

    [Fact]
    public void TheLanButtonJoinsTheLanRoom()
    {
        using Player me = new Player("Alice", true);
        using Peer bob = me.peer("Bob");
        // pair sends the lan click to Bob, then to Alice, and waits until both sides show each
        // other.
        me.pair(bob, "onButtonClick lan");
        Assert.Equal("Bob", me.text("Header/AdversaryInfo/Nickname"));
        me.cmd("onButtonClick main");
        // The log must contain both the start and the end of the LAN match after leaving with
        // main.
        Assert.Contains("onSubStart PVP-Lan", me.log());
        Assert.Contains("onSubEnd PVP-Lan", me.log());
    }
}
