// The rules the jobs rest on: five in a row (GameManager.checkChess) and the wire format of the
// eight game commands (GameSerialize).
using System.Collections;
using UnityEngine;
using Xunit;

public class RulesTests
{
    // the PVP scene with no server, on the 15 by 15 board
    static GameManager board(Player player)
    {
        // Opening the level with no partner and calling updateGame once gives a board that can be
        // filled directly.
        player.cmd("onButtonClick level");
        GameManager game = GameObject.Find("Game").GetComponent<GameManager>();
        game.updateGame();
        return game;
    }

    [Theory]
    [InlineData(1, 0)]
    [InlineData(0, 1)]
    [InlineData(1, 1)]
    [InlineData(1, -1)]
    public void FiveInEachDirectionWinsAroundTheMiddleStone(int dx, int dy)
    {
        using Player player = new Player("Alice");
        GameManager game = board(player);
        // Stones at offsets -2, -1, 1 and 2 leave the middle empty; for (1, -1) they are (5,9),
        // (6,8), (8,6) and (9,5), and checkChess counts 7,7 as the candidate to make five.
        foreach (int i in new[] { -2, -1, 1, 2 })
            game.updateChess(7 + i * dx, 7 + i * dy, "Black");
        Assert.True(game.checkChess(7, 7, "Black"));
        // The same stones do not count for White.
        Assert.False(game.checkChess(7, 7, "White"));
    }

    [Fact]
    public void FourOrABrokenRowDoesNotWin()
    {
        using Player player = new Player("Alice");
        GameManager game = board(player);
        // Black at 4, 5 and 6 plus 7 as the candidate make only four.
        foreach (int x in new[] { 4, 5, 6 })
            game.updateChess(x, 3, "Black");
        Assert.False(game.checkChess(7, 3, "Black"));
        // White at 8 breaks the row, so Black at 9 does not join 4 to 7 into five.
        game.updateChess(8, 3, "White");
        game.updateChess(9, 3, "Black");
        Assert.False(game.checkChess(7, 3, "Black"));
        // None of these placements opened the result window.
        Assert.False(player.shown("ResultWindows"));
    }

    [Fact]
    public void RowsAtTheEdgesAreCountedWithoutLeavingTheBoard()
    {
        using Player player = new Player("Alice");
        GameManager game = board(player);
        // For i from 10 to 13 four stones go along the bottom row, the left column and the
        // diagonal, so index 14 completes each five at the board's last cell.
        for (int i = 10; i < 14; i++)
        {
            game.updateChess(i, 0, "White");
            game.updateChess(0, i, "Black");
            game.updateChess(i, i, "Black");
        }
        Assert.True(game.checkChess(14, 0, "White"));
        Assert.True(game.checkChess(0, 14, "Black"));
        Assert.True(game.checkChess(14, 14, "Black"));
        // Seen from 0,0 the nearest Black stones start at index 10, so nothing connects there.
        Assert.False(game.checkChess(0, 0, "Black"));
        // the last stone makes five and the game is won
        game.updateChess(14, 14, "Black");
        Assert.Equal("胜 利", player.text("ResultWindows"));
    }

    [Fact]
    public void EachCommandComesBackAsItWasSent()
    {
        // Assert.Equal on boxed values fails if a byte comes back as an int, so the round trip
        // must keep each value's type as well as its key.
        Hashtable[] commands =
        {
            new Hashtable { { "name", "handshake" }, { "v", "Alice" } },
            new Hashtable { { "name", "piece" }, { "x", 3 }, { "y", 14 }, { "turn", "White" } },
            new Hashtable { { "name", "lose" }, { "v", (byte)1 } },
            new Hashtable { { "name", "emoji" }, { "index", (byte)21 } },
            new Hashtable { { "name", "gameVersion" }, { "version", 2 } },
            new Hashtable { { "name", "giveUp" }, { "v", (byte)1 } },
            new Hashtable { { "name", "offensive" }, { "v", (byte)0 } },
            new Hashtable { { "name", "winRate" }, { "rate", 66 } },
        };
        foreach (Hashtable sent in commands)
        {
            Hashtable back = GameSerialize.fromBytes(GameSerialize.toBytes(sent));
            Assert.Equal(sent.Count, back.Count);
            foreach (DictionaryEntry e in sent)
                Assert.Equal(e.Value, back[e.Key]);
        }
        // A name outside the eight encodes to an empty array, and a lone byte 9 decodes to a table
        // without a name.
        Assert.Empty(GameSerialize.toBytes(new Hashtable { { "name", "chat" } }));
        Assert.Null(GameSerialize.fromBytes(new byte[] { 9 })["name"]);
    }
}
