// Playback of the recorded match (Nanolink's time-machine) in mode 0.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlaybackTests
{
    /// <summary>
    /// Keeps only the stone lines of the host's board dump and drops the Sign marker and any other
    /// lines.
    /// </summary>
    static string[] stones(Player me) { return me.host.show().Split('\n').Where(l => l.StartsWith("Black ") || l.StartsWith("White ")).ToArray(); }

    [Fact]
    public void LoadReplaysTheLastMatchAtItsPaceWithoutInputOrCounts()
    {
        using Player me = new Player("Alice", true);
        using Peer bob = me.peer("Bob");
        me.pair(bob);
        // The time the match takes is measured so the replay's pace can be compared with it.
        float start = Time.realtimeSinceStartup;
        me.playToFive(bob);
        float took = Time.realtimeSinceStartup - start;
        // Waits 2.5 seconds, longer than the two-second undo window, before the board and prefs
        // are captured as the reference.
        me.run(2.5f);
        string[] played = stones(me);
        string prefs = File.ReadAllText(Path.Combine(me.data, "PlayerPrefs.json"));
        string own = me.text("Buttom/SelfInfo/Nickname"), color = GameManager.userColor;

        me.cmd("onButtonClick load");
        // The archive is copied right after load so the second load can be shown to leave it
        // unchanged.
        string file = File.ReadAllText(Path.Combine(me.data, "archives_file.dat"));
        // During playback a tap and the emoji and give-up buttons have no effect.
        me.cmd("tap 12 12");
        me.cmd("onButtonClick emojiBtn");
        me.cmd("onButtonClick giveUp");
        Assert.False(me.shown("EmojiWindows") || me.shown("GiveUpWindows"));
        me.until(() => me.text("Header/AdversaryInfo/Nickname") == "Bob");
        Assert.Equal(own, me.text("Buttom/SelfInfo/Nickname"));
        start = Time.realtimeSinceStartup;
        int seen = 0;
        // Each poll may see the stone count unchanged or one higher, never a jump or a drop, until
        // every stone is back within 60 seconds; the replay must also take within one second of
        // the match's own time.
        me.until(() =>
        {
            int now = stones(me).Length;
            Assert.InRange(now, seen, seen + 1);
            seen = now;
            return now == played.Length;
        }, 60);
        Assert.InRange(Time.realtimeSinceStartup - start, took - 1, took + 1);
        Assert.Equal(played, stones(me));
        // The replay keeps the same stones, the own color and the prefs, so no win or loss is
        // counted.
        Assert.Equal(color, GameManager.userColor);
        Assert.Equal(prefs, File.ReadAllText(Path.Combine(me.data, "PlayerPrefs.json")));

        // Loading again restarts from the first stone and leaves the archive as it was; going back
        // to main still changes no prefs and ends the playback sub-scene.
        me.cmd("onButtonClick load");
        me.until(() => stones(me).Length == 1);
        Assert.Equal(file, File.ReadAllText(Path.Combine(me.data, "archives_file.dat")));
        me.cmd("onButtonClick main");
        Assert.Equal(prefs, File.ReadAllText(Path.Combine(me.data, "PlayerPrefs.json")));
        Assert.Contains("onSubEnd PVP-Playback", me.log());
    }
}
