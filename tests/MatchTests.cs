// Two players through the server stand-in: this process's host and a peer host process.
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MatchTests
{
    /// <summary>
    /// Reads the tint of the Portrait image under a panel path; the tests compare it with Black and
    /// White to tell which color each side holds.
    /// </summary>
    static Color portrait(Player me, string path) { return me.find(path + "/Portrait").GetComponent<Image>().color; }

    [Fact]
    public void PairingOpensTheMatchAndShowsBothWinRates()
    {
        using Player me = new Player("Alice", true, ",\"chess_win\":\"2\",\"chess_lose\":\"1\"");
        using Peer bob = me.peer("Bob", ",\"chess_win\":\"1\",\"chess_lose\":\"3\"");
        // Alice is seeded with 2 wins and 1 loss, Bob with 1 win and 3 losses, so the expected
        // rates are 2 of 3 shown as 66% (cut, not rounded) and 1 of 4 shown as 25%.
        me.pair(bob);
        Assert.Equal("Bob", me.text("Header/AdversaryInfo/Nickname"));
        // The peer's rate arrives after pairing, so it is polled rather than read at once.
        me.until(() => me.text("Header/AdversaryInfo/WinRate") == "Win: 25%");
        Assert.Equal("Win: 66%", me.text("Buttom/SelfInfo/WinRate"));
        // The paired game runs on a 15 by 15 board.
        Assert.Equal(15, InputManager.sizeX);
        // The color is only known after pairing, so every check below branches on it.
        bool black = GameManager.userColor == "Black";
        Assert.Equal(black ? Color.black : Color.white, portrait(me, "Buttom/SelfInfo"));
        Assert.Equal(black ? Color.white : Color.black, portrait(me, "Header/AdversaryInfo"));
        Assert.Equal(black ? "我方先手" : "对方先手", me.text("OpeningHint"));
        // The opening hint is gone within 1.1 seconds.
        me.run(1.1f);
        Assert.False(me.shown("OpeningHint"));
        me.run(2f);
        // The ternary reads the Black side's panel; about 3.1 seconds after pairing its countdown
        // must lie between 55 and 58.
        Assert.InRange(int.Parse(me.text(black ? "Buttom/SelfInfo/RoundTime" : "Header/AdversaryInfo/RoundTime")), 55, 58);
        // Waits for the peer's output to show Alice's name, then searches that text for her rate
        // and for Bob's own portrait, which has the opposite color to Alice's.
        string other = bob.until("UI/Header/AdversaryInfo/Nickname: Alice");
        Assert.Contains("UI/Header/AdversaryInfo/WinRate: Win: 66%", other);
        Assert.Contains(black ? "SelfInfo/Portrait [#FFFFFFFF]" : "SelfInfo/Portrait [#000000FF]", other);
    }

    [Fact]
    public void StillMatchingAfterTwentyTicksConnectsAgainAndIsPairedLater()
    {
        using Player me = new Player("Alice", true);
        using Peer bob = me.peer("Bob");
        // Only Alice asks for a match here, so there is no one to pair her with yet.
        me.cmd("onButtonClick level");
        // After 21 seconds alone the client status must still be matching.
        me.run(21f);
        Assert.Equal("matching", Nanolink.NanoClient.getStatus());
        // Bob then asks for a match and the two are paired.
        bob.cmd("onButtonClick level");
        me.until(() => me.text("Header/AdversaryInfo/Nickname") == "Bob");
        // Nine more seconds bring the total to about 30, when matching alone raises an error in
        // MatchingAloneTimesOutWithAnError; once paired no error window may show.
        me.run(9f);
        Assert.False(me.shown("ErrorWindows"));
    }

    [Fact]
    public void AMoveShowsUndoThenReachesThePeerAndPassesTheTurn()
    {
        using Player me = new Player("Alice", true);
        using Peer bob = me.peer("Bob");
        me.pair(bob);
        // Sets up Alice's turn if needed; the peer's stone at 0,0 stays clear of the cells tapped
        // below.
        if (!me.myTurn)
            me.play(bob, 0, 0);
        // The tapped stone is drawn at once in this side's color with a Sign marker, and the undo
        // button appears.
        me.cmd("tap 7 7");
        Assert.True(me.shown("Buttom/Undo"));
        Assert.Contains(GameManager.userColor + " 7,7", me.host.show());
        Assert.Contains("Sign 7,7", me.host.show());
        // A second tap while the first move is still pending is not placed.
        me.cmd("tap 8 8");
        // After 2.1 seconds the undo window has closed, the move is sent and the turn passes.
        me.run(2.1f);
        Assert.False(me.shown("Buttom/Undo"));
        Assert.DoesNotContain(" 8,8", me.host.show());
        Assert.False(me.myTurn);
        // Bob must see Alice's stone before answering; he taps the taken 7,7 and then 9,9, which
        // must reach Alice's board and give her the turn.
        bob.until(GameManager.userColor + " 7,7");
        bob.cmd("tap 7 7");
        bob.cmd("tap 9 9");
        me.until(() => me.myTurn);
        Assert.Contains(" 9,9", me.host.show());
        // A fresh turn starts with a countdown of 58 to 60.
        Assert.InRange(int.Parse(me.text("Buttom/SelfInfo/RoundTime")), 58, 60);
    }

    [Fact]
    public void UndoWithinTwoSecondsTakesTheStoneBackAndSendsNothing()
    {
        using Player me = new Player("Alice", true);
        using Peer bob = me.peer("Bob");
        me.pair(bob);
        if (!me.myTurn)
            me.play(bob, 0, 0);
        me.cmd("tap 7 7");
        // Undo is pressed one second after the tap, inside the two-second window.
        me.run(1f);
        me.cmd("onButtonClick undo");
        // Undo removes the stone, hides the button and keeps the turn with Alice.
        Assert.False(me.shown("Buttom/Undo"));
        Assert.DoesNotContain("7,7", me.host.show());
        Assert.True(me.myTurn);
        // Three seconds later Bob's output still lacks 7,7, so nothing was sent.
        me.run(3f);
        Assert.DoesNotContain("7,7", bob.show());
        // A new move then commits after 2.1 seconds as usual.
        me.cmd("tap 6 6");
        me.run(2.1f);
        Assert.False(me.myTurn);
    }

    [Fact]
    public void FiveInARowWinsForOneAndLosesForTheOther()
    {
        using Player me = new Player("Alice", true);
        using Peer bob = me.peer("Bob");
        me.pair(bob);
        // The expectations assume the side that moved first is the one completing five in
        // playToFive.
        bool meFirst = me.myTurn;
        me.playToFive(bob);
        string winner = meFirst ? "胜 利" : "败 北";
        me.until(() => me.shown("ResultWindows") && me.text("ResultWindows") == winner);
        // With no earlier results, 1 win and 0 losses shows 100% and 0 and 1 shows 0%, and the
        // PlayerPrefs counters match.
        Assert.Equal(meFirst ? "Win: 100%" : "Win: 0%", me.text("Buttom/SelfInfo/WinRate"));
        Assert.Equal(meFirst ? 1 : 0, PlayerPrefs.GetInt("chess_win"));
        Assert.Equal(meFirst ? 0 : 1, PlayerPrefs.GetInt("chess_lose"));
        // Bob must end with the opposite result and rate.
        string other = bob.until("GameOver: " + (meFirst ? "败 北" : "胜 利"));
        Assert.Contains("SelfInfo/WinRate: Win: " + (meFirst ? "0%" : "100%"), other);
    }

    [Fact]
    public void OwnTurnTimingOutGivesUp()
    {
        using Player me = new Player("Alice", true);
        using Peer bob = me.peer("Bob");
        me.pair(bob);
        if (!me.myTurn)
            me.play(bob, 0, 0);
        // With 52 seconds of the turn gone, the own countdown turns red.
        me.run(52f);
        Assert.Equal(Color.red, me.find("Buttom/SelfInfo/RoundTime").GetComponent<Text>().color);
        // Ten more seconds run the turn out: a loss is stored and Bob gets the same notice as when
        // a player gives up by hand.
        me.run(10f);
        Assert.Equal("回合超时", me.text("ResultWindows"));
        Assert.Equal(1, PlayerPrefs.GetInt("chess_lose"));
        bob.until("GameOver: 对手认输");
    }

    [Fact]
    public void APeerSilentForItsWholeTurnIsAnError()
    {
        using Player me = new Player("Alice", true);
        using Peer bob = me.peer("Bob");
        me.pair(bob);
        // Sets up the turn so that Bob is to move when his process is frozen.
        if (me.myTurn)
            me.play(bob, 0, 0);
        // Sending SIGSTOP through the kill command suspends the peer process, so it stops
        // answering without exiting.
        Process.Start("kill", "-STOP " + bob.process.Id).WaitForExit();
        // Fifty seconds of silence are still inside Bob's turn, so there is no error yet.
        me.run(50f);
        Assert.False(me.shown("ErrorWindows"));
        // At 62 seconds the turn has run out and the error window shows the timeout text.
        me.run(12f);
        Assert.Equal("对手网络异常，超时断开", me.text("ErrorWindows"));
    }

    [Fact]
    public void ChatShowsTheEmojiOrPhraseOnBothSidesForTwoSeconds()
    {
        using Player me = new Player("Alice", true);
        using Peer bob = me.peer("Bob");
        me.pair(bob);
        // The emoji button opens the emoji pane, shiftView swaps it for the phrase pane, and the
        // close button hides the whole window.
        me.cmd("onButtonClick emojiBtn");
        Assert.True(me.shown("EmojiWindows/Emojis"));
        me.cmd("onButtonClick shiftView");
        Assert.True(me.shown("EmojiWindows/Phrases"));
        Assert.False(me.shown("EmojiWindows/Emojis"));
        me.cmd("onButtonClick closeEmojiWindows");
        Assert.False(me.shown("EmojiWindows"));
        // Index 21 is a phrase: its text and the sender's name show, the emoji image stays hidden,
        // and Bob shows the same.
        me.cmd("onEmojiClick 21");
        Assert.Equal("快点啊，我等的花儿都谢了！", me.text("MessageWindows/Phrase"));
        Assert.Equal("Alice:", me.text("MessageWindows/UName"));
        Assert.False(me.shown("MessageWindows/Emoji"));
        Assert.Contains("MessageWindows/UName: Alice:", bob.until("MessageWindows/Phrase: 快点啊，我等的花儿都谢了！"));
        // Index 3 from Bob arrives as an image with its sprite set.
        bob.cmd("onEmojiClick 3");
        me.until(() => me.text("MessageWindows/UName") == "Bob:");
        Assert.True(me.shown("MessageWindows/Emoji/EmojiIMG"));
        Assert.NotNull(me.find("MessageWindows/Emoji/EmojiIMG").GetComponent<Image>().overrideSprite);
        // The message window hides itself after about two seconds.
        me.run(2.1f);
        Assert.False(me.shown("MessageWindows"));
    }

    [Fact]
    public void GivingUpIsALossHereAndAWinThere()
    {
        using Player me = new Player("Alice", true);
        using Peer bob = me.peer("Bob");
        me.pair(bob);
        // Continue dismisses the give-up dialog with no effect; only makeSureGiveUp ends the game.
        me.cmd("onButtonClick giveUp");
        Assert.True(me.shown("GiveUpWindows"));
        me.cmd("onButtonClick continue");
        Assert.False(me.shown("GiveUpWindows"));
        me.cmd("onButtonClick giveUp");
        me.cmd("onButtonClick makeSureGiveUp");
        // The side that gave up stores a loss, while Bob, with no earlier results, gets 1 win and
        // so shows 100%.
        Assert.Equal("再接再厉", me.text("ResultWindows"));
        Assert.Equal(1, PlayerPrefs.GetInt("chess_lose"));
        Assert.Contains("SelfInfo/WinRate: Win: 100%", bob.until("GameOver: 对手认输"));
        me.cmd("onButtonClick closeResultWindows");
        Assert.False(me.shown("ResultWindows"));
    }

    [Fact]
    public void MenuBackAndLeavingMidGameCountALossAndTellThePeer()
    {
        using Player me = new Player("Alice", true);
        using Peer bob = me.peer("Bob");
        me.pair(bob);
        // Back opens the menu and continue closes it; leaving for the main screen mid-game then
        // counts a loss, and Bob is told about the disconnect.
        me.cmd("back");
        Assert.True(me.shown("MenuWindows"));
        me.cmd("onButtonClick continue");
        Assert.False(me.shown("MenuWindows"));
        me.cmd("onButtonClick menu");
        me.cmd("onButtonClick main");
        Assert.True(me.shown("Mode"));
        Assert.Equal(1, PlayerPrefs.GetInt("chess_lose"));
        bob.until("ErrorTip: 对手已断开连接");
        // Bob quits and must exit within five seconds; his stored prefs hold no loss, so the
        // disconnect costs only the side that left.
        bob.cmd("onButtonClick closeErrorWindows");
        bob.cmd("onButtonClick quit");
        Assert.True(bob.process.WaitForExit(5000));
        Assert.DoesNotContain("chess_lose", File.ReadAllText(Path.Combine(bob.data, "PlayerPrefs.json")));
        // Back on the mode screen stops the engine.
        me.cmd("back");
        Assert.False(Engine.running);
    }

    [Fact]
    public void RetryMatchesTheSameWayAgainAndQuitMidGameIsALoss()
    {
        using Player me = new Player("Alice", true);
        using Peer bob = me.peer("Bob");
        me.pair(bob);
        // A second pairing through retry must land on Bob again.
        me.pair(bob, "onButtonClick retry");
        Assert.Equal("Bob", me.text("Header/AdversaryInfo/Nickname"));
        // Splitting the log on the level's start marker gives one more piece than there are
        // markers, so 2 means the level started once per pairing.
        Assert.Equal(2, me.log().Split("onSubStart PVP-Level-8").Length - 1);
        // Quitting mid-game stops the engine, still records a loss, and Bob sees the disconnect
        // tip.
        me.cmd("onButtonClick quit");
        Assert.False(Engine.running);
        Assert.Equal(1, PlayerPrefs.GetInt("chess_lose"));
        bob.until("ErrorTip: 对手已断开连接");
    }

    [Fact]
    public void LatencyAndSignalFollowTheServersAnswer()
    {
        // Set before the players and their server are created, and cleared in finally so it does
        // not carry over into other tests.
        System.Environment.SetEnvironmentVariable("NANOSERVER_DELAY_MS", "300");
        try
        {
            using Player me = new Player("Alice", true);
            using Peer bob = me.peer("Bob");
            me.pair(bob);
            // Waits for a real reading, skipping an empty label or 0 ms.
            me.until(() => me.text("Buttom/Latency") is not ("" or "0 ms"));
            // The number before " ms" must lie between 145 and 299 under the 300 setting, and the
            // signal icon's color string is then checked.
            Assert.InRange(int.Parse(me.text("Buttom/Latency").Split(' ')[0]), 145, 299);
            Assert.Equal("#FF8C00FF", me.find("Buttom/SignalIcon").GetComponent<Image>().color.ToString());
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("NANOSERVER_DELAY_MS", null);
        }
    }

    [Fact]
    public void MatchingAloneTimesOutWithAnError()
    {
        using Player me = new Player("Alice", true);
        // Matching alone shows no error at 28 seconds but the timeout error by 30.
        me.cmd("onButtonClick level");
        me.run(28f);
        Assert.False(me.shown("ErrorWindows"));
        me.run(2f);
        Assert.Equal("匹配超时，请稍后再试", me.text("ErrorWindows"));
    }

    [Fact]
    public void AServerRestartShowsTheReconnectHintAndTheMatchGoesOn()
    {
        using Player me = new Player("Alice", true);
        using Peer bob = me.peer("Bob");
        me.pair(bob);
        // Waits for the opening hint to leave both screens, so its return below can only come from
        // the outage.
        me.run(1.1f);
        Assert.True(SpinWait.SpinUntil(() => !bob.show().Contains("OpeningHint"), 10000));
        // Stopping the server brings up the reconnect text on both sides.
        me.server.stop();
        me.until(() => me.shown("OpeningHint"));
        Assert.Equal("网络重连中...", me.text("OpeningHint"));
        bob.until("网络重连中...");
        // A new server on the same port lets the client reconnect; the text then clears on both
        // sides and the game still accepts a move.
        me.server = new NanoServer.Server(me.port);
        me.server.start();
        me.until(() => Nanolink.NanoClient.isConnected());
        Assert.True(SpinWait.SpinUntil(() => !bob.show().Contains("网络重连中..."), 10000));
        me.run(0.5f);
        Assert.False(me.shown("OpeningHint"));
        me.play(bob, 4, 4);
    }
}
