// The host's part of what Unity's scene files hold: builds the scenes Main (build index 0) and PVP
// (1) with the objects, components and wiring the scripts expect.
using UnityEngine;
using UnityEngine.UI;
using Obberel;

public static class Scenes
{
    /// <summary>
    /// Makes a named object under parent. One built with active false stays out of Host.show, which
    /// lists only objects active in the hierarchy, until something activates it.
    /// </summary>
    static GameObject child(GameObject parent, string name, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Adds a Text to go and returns it, so a caller can set its text or keep it for wiring.
    /// </summary>
    static Text text(GameObject go) { return go.AddComponent<Text>(); }

    /// <summary>
    /// Builds scene 0. Host's type command writes to UI/Main/InputField/Text, so that path must
    /// keep the names used here.
    /// </summary>
    public static void main()
    {
        GameObject ui = new GameObject("UI");
        ui.AddComponent<UIManager>();
        GameObject login = child(ui, "Main");
        text(child(child(login, "InputField"), "Text"));
        text(child(login, "ErrorTip", false)).text = "昵称不能为空";
        child(ui, "Mode", false);
        // Cipher1 to Cipher4, with the loop running i from 1 through 4, and each entry gets its
        // own Text child.
        GameObject cipherList = child(child(child(ui, "CipherWindows", false), "CipherPanel"), "CipherList");
        for (int i = 1; i <= 4; i++)
            text(child(child(cipherList, "Cipher" + i), "Text"));
        Text poweredBy = text(child(ui, "PoweredBy"));

        GameObject scene = new GameObject("MainScene");
        scene.AddComponent<MainScene>().PoweredByText = poweredBy;
        scene.AddComponent<CheckUpdate>();
        new GameObject("AppLogger").AddComponent<AppLoggerBehaviour>();
    }

    /// <summary>
    /// Builds scene 1. infos holds the opponent's panel first and the player's second, so
    /// winRates[0] goes to enemyWinRate and winRates[1] to selfWinRate.
    /// </summary>
    public static void pvp()
    {
        GameObject ui = new GameObject("UI");
        ui.AddComponent<TimeCountdown>();
        GameObject buttom = child(ui, "Buttom");
        Text[] winRates = new Text[2];
        GameObject[] infos = { child(child(ui, "Header"), "AdversaryInfo"), child(buttom, "SelfInfo") };
        for (int i = 0; i < 2; i++)
        {
            text(child(infos[i], "Nickname"));
            child(infos[i], "Portrait").AddComponent<Image>();
            text(child(infos[i], "RoundTime"));
            winRates[i] = text(child(infos[i], "WinRate"));
        }
        Text latency = text(child(buttom, "Latency"));
        child(buttom, "SignalIcon").AddComponent<Image>();
        child(buttom, "Undo", false);
        text(child(buttom, "GameUpdateInfo", false));
        text(child(child(ui, "OpeningHint"), "Text"));
        child(ui, "MenuWindows", false);
        child(ui, "GiveUpWindows", false);
        text(child(child(child(ui, "ResultWindows", false), "Result"), "GameOver"));
        text(child(child(child(ui, "ErrorWindows", false), "Error"), "ErrorTip"));
        GameObject emojiWindows = child(ui, "EmojiWindows", false);
        child(emojiWindows, "Emojis");
        child(emojiWindows, "Phrases", false);
        GameObject messageWindows = child(ui, "MessageWindows", false);
        Image emoji = child(child(messageWindows, "Emoji"), "EmojiIMG").AddComponent<Image>();
        emoji.sprite = new Sprite { textureRect = new Rect(0, 0, 1, 1) };
        text(child(messageWindows, "Phrase"));
        text(child(messageWindows, "UName"));

        GameObject game = new GameObject("Game");
        GameManager gameManager = game.AddComponent<GameManager>();
        gameManager.enemyWinRate = winRates[0];
        gameManager.selfWinRate = winRates[1];
        game.AddComponent<GobangNetwork>().latencyText = latency;
        game.AddComponent<PvPScene>();
        // Host converts board cells through these two points: one cell is (C1 − C0) /
        // InputManager.sizeX across and / sizeY up. So if C1 − C0 were 10 on x with sizeX 5, tap 3
        // 0 would land 6 to the right of C0.
        GameObject c0 = child(game, "C0"), c1 = child(game, "C1");
        c0.transform.localPosition = new Vector3(Config.c0PositionX_0, Config.c0PositionY_0, 0);
        c1.transform.localPosition = new Vector3(Config.c1PositionX_0, Config.c1PositionY_0, 0);

        GameObject chess = new GameObject("Chess");
        InputManager input = chess.AddComponent<InputManager>();
        input.c0 = c0.transform;
        input.c1 = c1.transform;
        // Host.show reads stones from this Pieces child, turning each position back into a cell by
        // the same spacing and rounding to the nearest whole cell.
        input.pieces = child(chess, "Pieces").transform;
        // Indexes 0, 1 and 2 of piece are the prefabs named Black, White and Sign, in that order.
        input.piece = new[] { Engine.prefab("Black"), Engine.prefab("White"), Engine.prefab("Sign") };
        input.clipChess = new AudioClip();
        chess.AddComponent<SpriteRenderer>().sprite = new Sprite { textureRect = new Rect(0, 0, 1, 1) };

        new GameObject("Main Camera").AddComponent<Camera>().orthographic = true;
    }
}
