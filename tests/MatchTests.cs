// Two players through the server stand-in: this process's host and a peer host process.
using UnityEngine;
using Xunit;

public class MatchTests
{
    [Fact]
    public void PairingOpensTheMatchOnBothSides()
    {
        using Player me = new Player("Alice", true, ",\"chess_win\":\"2\",\"chess_lose\":\"1\"");
        using Peer bob = me.peer("Bob", ",\"chess_win\":\"1\",\"chess_lose\":\"3\"");
        bob.cmd("onButtonClick level");
        me.cmd("onButtonClick level");
        me.until(() => me.text("Header/AdversaryInfo/Nickname") == "Bob");
        me.until(() => me.text("Header/AdversaryInfo/WinRate") == "Win: 25%");
        Assert.Equal("Win: 66%", me.text("Buttom/SelfInfo/WinRate"));
        Assert.Equal(15, InputManager.sizeX);
        bool black = GameManager.userColor == "Black";
        Assert.Equal(black ? Color.black : Color.white, me.find("Buttom/SelfInfo/Portrait").GetComponent<UnityEngine.UI.Image>().color);
        Assert.Equal(black ? Color.white : Color.black, me.find("Header/AdversaryInfo/Portrait").GetComponent<UnityEngine.UI.Image>().color);
        Assert.Equal(black ? "我方先手" : "对方先手", me.text("OpeningHint"));
        me.run(1.1f);
        Assert.False(me.shown("OpeningHint"));
        string turnTime = black ? "Buttom/SelfInfo/RoundTime" : "Header/AdversaryInfo/RoundTime";
        me.run(2f);
        Assert.InRange(int.Parse(me.text(turnTime)), 55, 58);
        string other = bob.show();
        Assert.Contains("UI/Header/AdversaryInfo/Nickname: Alice", other);
        Assert.Contains("UI/Header/AdversaryInfo/WinRate: Win: 66%", other);
        Assert.Contains(black ? "SelfInfo/Portrait [#FFFFFFFF]" : "SelfInfo/Portrait [#000000FF]", other);
    }
}
