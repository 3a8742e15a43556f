/*
 * Runs one networked five-in-a-row match on this client. recvMessage dispatches each message by
 * its name field: handshake picks the board layout and colours, piece mirrors a stone, and lose or
 * giveUp ends the game. Board state lives in the chess array, written by updateChess and by piece
 * messages, and checkChess scans it for five in a row around the last stone. Match state is
 * static, so Awake resets it for each scene, and Start must run before any handler because they
 * all use the ui object it finds. Win and loss counts persist in PlayerPrefs and feed the win rate
 * shown and reported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Nanolink;
using Obberel;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{

    /// <summary>
    /// The peer's version from its gameVersion message. Awake sets it to 0, so if that message does
    /// not arrive before the handshake, it differs from Config.gameVersion and the 19 by 19 layout
    /// is chosen.
    /// </summary>
    public static int gameVersion;

    /// <summary>
    /// These are the current board dimensions; the layout switches overwrite them and checkChess
    /// uses them as its bounds. Being static, they keep the last layout across scene loads, and
    /// Awake allocates the board with that size.
    /// </summary>
    public static int sizeX = Config.chessboardSize_2;
    public static int sizeY = Config.chessboardSize_2;

    public static string nickname;     //我的昵称
    public static string enemyNickname;//对方昵称

    /// <summary>
    /// A percentage from 0 to 100, recomputed only once at least one game is recorded; until then
    /// it keeps its previous value.
    /// </summary>
    public static int winRate;  // 胜率
    public Text selfWinRate;    // 我的胜率（UI）
    public Text enemyWinRate;   // 敌方的胜率（UI）

    /// <summary>
    /// Indexed [x, y]. Each cell holds the turn string of the stone there, or null when the cell is
    /// empty. Every layout switch replaces it with a fresh, empty array.
    /// </summary>
    private string[,] chess;   // 棋盘状态

    public static string curTurn;   //当前轮谁落子
    /// <summary>
    /// This client's colour, Black or White, as set by updateUserInfo.
    /// </summary>
    public static string userColor; //轮落子的角色

    public static bool gameStarted; // 游戏开始
    public static bool isOver;  // 游戏是否结束

    /// <summary>
    /// Counts the peer's handshakes; only the first one sets up the match.
    /// </summary>
    public static int reconnection; // 重连

    /// <summary>
    /// Looked up in Start; every handler that touches the UI depends on it.
    /// </summary>
    GameObject ui;
    /// <summary>
    /// This client's last colour index: 0 means black and moving first, 1 means white. It is set by
    /// randomPiece or the offensive message, and PVE handshakes reuse it.
    /// </summary>
    public static int myLastOffensive;

    // Use this for initialization
    void Awake()
    {
        // Statics outlive the previous scene's match, so they are reset here before any message
        // arrives.
        gameVersion = 0;
        curTurn = "Black";
        gameStarted = false;
        isOver = false;
        reconnection = 0;
        // Allocated with whatever sizeX and sizeY hold now; the handshake replaces the array with
        // the chosen layout.
        chess = new string[sizeX, sizeY];

        // 更新我的胜率（UI）
        UpdateSelfWinRate();
    }


    void Start()
    {
        // GetString returns an empty string when no nickname has been saved.
        nickname = PlayerPrefs.GetString("nickname");
        ui = GameObject.Find("UI");

        //初始显示
        GameObject selfNickname = ui.transform.Find("Buttom/SelfInfo/Nickname").gameObject;
        selfNickname.GetComponent<Text>().text = nickname;
    }

    void Update()
    {
        // On Android only, the Escape key opens the menu window and sets InputManager.skip.
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                GameObject menuWindows = ui.transform.Find("MenuWindows").gameObject;
                menuWindows.SetActive(true);

                InputManager.skip = true;
            }
        }
    }

    /// <summary>
    /// Hides the opening hint after the delay; updateUserInfo starts it with one second.
    /// </summary>
    IEnumerator hideHintWait(float time)
    {
        yield return new WaitForSeconds(time);

        GameObject openingHintObj = ui.transform.Find("OpeningHint").gameObject;
        openingHintObj.SetActive(false);
    }

    /// <summary>
    /// Records a stone and, if it completes five in a row, ends the game as a win for this client.
    /// It tells the peer it lost, closes the error window, shows the victory text and adds one to
    /// chess_win. In PVE mode it returns before storing anything. x and y index the array directly,
    /// so they must lie inside the current size.
    /// </summary>
    public void updateChess(int x, int y, string turn)
    {
        if (GobangNetwork.mode == (int)Mode.PVE)
        {
            return;
        }

        chess[x, y] = turn;

        // checkChess reads the board with this stone already in place, so the store above must
        // come first.
        if (checkChess(x, y, turn))
        {
            // 游戏成立
            isOver = true;
            gameStarted = false;

            //通知对方输了
            Hashtable h = new Hashtable();
            // The peer handles this in its lose case, which records its loss and shows its defeat
            // screen after two seconds.
            h.Add("name", "lose");
            h.Add("v", (byte)1);   //消息号
            NanoClient.send(GameSerialize.toBytes(h), 255);

            //显示我的胜利
            GameObject errorWindows = ui.transform.Find("ErrorWindows").gameObject;
            errorWindows.SetActive(false);

            GameObject resultWindows = ui.transform.Find("ResultWindows").gameObject;
            GameObject resultObj = resultWindows.transform.Find("Result").gameObject;
            GameObject gameoverObj = resultObj.transform.Find("GameOver").gameObject;
            gameoverObj.GetComponent<Text>().text = "胜 利";
            resultWindows.SetActive(true);

            //更新我的输赢情况
            PlayerPrefs.SetInt("chess_win", PlayerPrefs.GetInt("chess_win", 0) + 1);

            // 更新我的胜率（UI）
            UpdateSelfWinRate();
        }
    }

    /// <summary>
    /// 收到指令
    /// </summary>
    /// <param name="values">Values.</param>
    /// <param name="fromIndex">From index.</param>
    public void recvMessage(Hashtable values, byte fromIndex)
    {
        // Every message carries a string name. Each field is unboxed to the exact type the sender
        // boxed, and a value of another type throws InvalidCastException.
        switch ((string)values["name"])
        {

            // 游戏版本
            case "gameVersion":

                // This client's own gameVersion message is ignored, so only the peer's version is
                // stored.
                if (fromIndex == NanoClient.getInt("client-index", -1))
                {
                    return;
                }

                gameVersion = (int)values["version"];

                break;

            //握手
            case "handshake":
                // This client's own handshake is ignored.
                if (fromIndex == NanoClient.getInt("client-index", -1))
                {
                    return;
                }

                //再次配对
                reconnection++;
                // For example, a second handshake after pairing again brings the count to 2 and
                // returns before any layout, colour or timer change.
                if (reconnection > 1)
                {
                    return;
                }

                //对手昵称
                enemyNickname = "" + values["v"];


                //新版本有更新
                if (gameVersion > Config.gameVersion && CheckUpdate.versionUpdate == 1)
                {
                    //显示更新信息
                    GameObject gameMgr = GameObject.Find("Game");
                    // Without the Game object the handshake stops here, so no layout is set and
                    // the timer does not start.
                    if (gameMgr == null)
                    {
                        return;
                    }
                    // Runs when the peer's version is newer and the remote updateGame flag equals
                    // 1; afterwards the layout choice below still runs.
                    GobangNetwork networkMgr = gameMgr.GetComponent<GobangNetwork>();
                    networkMgr.showVersionUpdateInfo();

                }

                // 同版本，PVP，或者PVE且服务器有位置信息
                if (gameVersion == Config.gameVersion)
                {
                    // With equal versions the 15 by 15 layout is used. In PVE the colour comes
                    // from myLastOffensive; in PVP randomPiece decides it.
                    updateGame();

                    // PVE：使用服务端返回的位置信息
                    if (NanoClient.getInt("mode", -1) == (int)Mode.PVE)
                    {
                        updateUserInfo(myLastOffensive);
                    }

                    // PVP：随机设置先后手
                    else
                    {
                        // randomPiece returns at once on every client but index 0; the others get
                        // their colour from the offensive message.
                        randomPiece();
                    }

                }
                // 不同版本
                else
                {
                    // Any other version, including 0 when none was received, uses the 19 by 19
                    // layout with colours by client index: index 0 takes black and any other index
                    // white.
                    recoverUpdateGame();
                    updateUserInfo(NanoClient.getInt("client-index", -1));
                }

                //回合swith
                GameObject uiObj = GameObject.Find("UI");
                // Resets the round time and starts countdown with zero delay and a one-second
                // interval.
                TimeCountdown timeCountdown = uiObj.GetComponent<TimeCountdown>();
                timeCountdown.resetRoundTime();
                timeCountdown.startInvokeRepeating("countdown", 0, 1f);

                break;

            //偏移量
            case "offensive":
                if (fromIndex == NanoClient.getInt("client-index", -1))
                {
                    return;
                }

                // The peer sent its own colour index, so this client takes the other one: v 0
                // gives 1 (white) and v 1 gives 0 (black).
                myLastOffensive = ((byte)values["v"] + 1) % 2;
                updateUserInfo(myLastOffensive);

                break;

            //落子
            case "piece":

                //落子信息
                int x = (int)values["x"];
                int y = (int)values["y"];
                string turn = (string)values["turn"];

                // Coordinates outside the current array are dropped; for example, x 17 sent under
                // the 19 by 19 layout to a 15 by 15 board is ignored.
                if (x < 0 || x >= chess.GetLength(0) || y < 0 || y >= chess.GetLength(1))
                {
                    return;
                }

                // 更新棋盘标签
                GameObject chessObj = GameObject.Find("Chess");
                // Without the Chess object the stone is neither drawn nor stored.
                if (chessObj == null)
                {
                    return;
                }

                // Piece messages are applied whichever side sent them, and no win check runs here;
                // updateChess does that.
                InputManager inputMgr = chessObj.GetComponent<InputManager>();
                inputMgr.setPiece(x, y, turn);

                // 更新棋盘状态
                chess[x, y] = turn;
                break;

            //游戏结束
            case "lose":
                // A lose message means the peer made five in a row. The game ends in both modes,
                // but only PVP records the loss and shows a result.
                isOver = true;
                gameStarted = false;

                // PVE
                if (GobangNetwork.mode == (int)Mode.PVE)
                {
                    return;
                }

                // PVP
                //我输了
                PlayerPrefs.SetInt("chess_lose", PlayerPrefs.GetInt("chess_lose", 0) + 1);

                // 更新我的胜率（UI）
                UpdateSelfWinRate();

                // The defeat screen appears after a two-second delay.
                StartCoroutine(showLoseUI(2f));

                break;

            //聊天表情
            case "emoji":

                // Emoji messages from either side are shown, labelled with the opponent's or this
                // client's nickname according to fromIndex.
                GameObject gameObj = GameObject.Find("Game");
                if (gameObj == null)
                {
                    return;
                }
                GobangNetwork network = gameObj.GetComponent<GobangNetwork>();

                if (fromIndex != NanoClient.getInt("client-index", -1))
                {
                    network.updateMessageView(enemyNickname, "" + values["index"]);
                }
                else
                {
                    network.updateMessageView(nickname, "" + values["index"]);
                }

                break;

            //放弃
            case "giveUp":
                // The peer resigned; in PVP this counts as a win, and the result window shows that
                // the opponent gave up.
                isOver = true;
                gameStarted = false;

                // PVE
                if (GobangNetwork.mode == (int)Mode.PVE)
                {
                    return;
                }

                // PVP
                GameObject errorWindows = ui.transform.Find("ErrorWindows").gameObject;
                errorWindows.SetActive(false);

                GameObject resultWindows = ui.transform.Find("ResultWindows").gameObject;
                GameObject resultObj = resultWindows.transform.Find("Result").gameObject;
                GameObject gameoverObj = resultObj.transform.Find("GameOver").gameObject;
                gameoverObj.GetComponent<Text>().text = "对手认输";
                resultWindows.SetActive(true);

                //更新我的输赢情况
                PlayerPrefs.SetInt("chess_win", PlayerPrefs.GetInt("chess_win", 0) + 1);

                // 更新我的胜率（UI）
                UpdateSelfWinRate();

                break;

            //更新对手胜率
            case "winRate":
                // The rate must arrive boxed as an int.
                UpdateEnemyWinRate((int)values["rate"]);

                break;

            default:
                // Unknown names are only logged.
                Debug.Log("无效的指令");
                break;
        }

    }

    //更新用户信息
    public void updateUserInfo(int offensive)
    {
        // Shows the opponent's nickname and colours both portraits. Offensive 0 makes this client
        // black and first to move; any other value makes it white, with the opponent moving first.
        // The opening hint then shows who moves first.
        GameObject enemyNicknameObj = ui.transform.Find("Header/AdversaryInfo/Nickname").gameObject;
        enemyNicknameObj.GetComponent<Text>().text = enemyNickname;

        GameObject selfPortraitObj = ui.transform.Find("Buttom/SelfInfo/Portrait").gameObject;
        Image selfPortraitImage = selfPortraitObj.GetComponent<Image>();

        GameObject enemyPortraitObj = ui.transform.Find("Header/AdversaryInfo/Portrait").gameObject;
        Image enemyPortraitImage = enemyPortraitObj.GetComponent<Image>();

        // offensive = 0：黑棋
        // offensive = 1：白棋
        string hintStr = string.Empty;

        if (offensive == 0)
        {
            userColor = "Black";
            selfPortraitImage.color = Color.black;
            enemyPortraitImage.color = Color.white;
            hintStr = "我方先手";
        }
        else
        {
            userColor = "White";
            selfPortraitImage.color = Color.white;
            enemyPortraitImage.color = Color.black;
            hintStr = "对方先手";
        }

        GameObject openingHintObj = ui.transform.Find("OpeningHint").gameObject;
        openingHintObj.GetComponentInChildren<Text>().text = hintStr;
        // The hint hides itself after one second.
        StartCoroutine(hideHintWait(1f));
    }

    //随机配置黑白
    public void randomPiece()
    {
        // Only client 0 draws the colours, so both sides take opposite values from one draw.
        if (NanoClient.getInt("client-index", -1) != 0)
        {
            return;
        }

        int x = NanoRandom.Range(0, 2);
        // Stored so that a later PVE handshake can reuse it.
        myLastOffensive = x;
        Hashtable h = new Hashtable();
        h.Add("name", "offensive");
        h.Add("v", (byte)x);   //消息号
        // The peer inverts this value in its offensive case, and this client applies x directly.
        NanoClient.send(GameSerialize.toBytes(h), 255);
        updateUserInfo(x);
    }

    /// <summary>
    /// Shows the defeat text after the delay, which gives the final stone time to appear first.
    /// </summary>
    IEnumerator showLoseUI(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        GameObject resultWindows = ui.transform.Find("ResultWindows").gameObject;
        GameObject resultObj = resultWindows.transform.Find("Result").gameObject;
        GameObject gameoverObj = resultObj.transform.Find("GameOver").gameObject;
        gameoverObj.GetComponent<Text>().text = "败 北";
        resultWindows.SetActive(true);

    }

    //我的胜率
    public void UpdateSelfWinRate()
    {
        // A missing key reads as 0.
        int win = PlayerPrefs.GetInt("chess_win");
        int lose = PlayerPrefs.GetInt("chess_lose");

        // With no recorded games, winRate keeps its previous value. For example, 2 wins and 1 loss
        // give 2 / 3 * 100 = 66.67, floored to 66; the clamp keeps the result between 0 and 100.
        if ((win + lose) != 0)
        {
            winRate = Mathf.Min(
            Mathf.Max((Mathf.FloorToInt(win * 1.0f / (win + lose) * 100)), 0)
                , 100);
        }

        // The rate is shown as Win: N%, then reported to AppLogger as an event named after the
        // rate and as the winRate status.
        selfWinRate.text = "Win: " + winRate + "%";


        // 数据统计
        AppLogger.onEvent("winRate/" + winRate, "@last");
        AppLogger.setStatus("winRate", winRate, false);

    }

    // 对方的胜率
    void UpdateEnemyWinRate(int rate)
    {
        // Shows the rate the peer sent, without recomputing it.
        enemyWinRate.text = "Win: " + rate + "%";
    }


    // 检查当前棋子状态
    public bool checkChess(int x, int y, string turn)
    {
        // X横向

        int checkX = 0;

        // On each line through (x, y), counts stones of the same turn moving away from the new
        // stone on both sides. Each side stops at a gap, a different stone, the board edge or four
        // stones. Four or more besides the new stone make five; for example, stones from x-2 to
        // x+2 give 2 + 2 = 4 and return true. Longer runs also win, since both sides together can
        // reach eight.
        for (int i = 1; i < 5; i++)
        {
            if (x + i >= sizeX)
            {
                break;
            }

            if (chess[i + x, y] == turn)
            {
                checkX++;
            }
            else
            {
                break;
            }
        }

        // The left side adds to the same count, so a stone placed in the middle of a row is found.
        for (int i = 1; i < 5; i++)
        {
            if (x - i < 0)
            {
                break;
            }

            if (chess[x - i, y] == turn)
            {
                checkX++;
            }
            else
            {
                break;
            }
        }

        if (checkX >= 4)
        {
            return true;
        }


        // Y竖向
        int checkY = 0;

        // The vertical line uses the same two-sided count along y.
        for (int i = 1; i < 5; i++)
        {
            if (y + i >= sizeY)
            {
                break;
            }

            if (chess[x, i + y] == turn)
            {
                checkY++;
            }
            else
            {
                break;
            }
        }

        for (int i = 1; i < 5; i++)
        {
            if (y - i < 0)
            {
                break;
            }

            if (chess[x, y - i] == turn)
            {
                checkY++;
            }
            else
            {
                break;
            }
        }

        if (checkY >= 4)
        {
            return true;
        }

        // 左上到右下
        int checkXY1 = 0;

        // On this diagonal, x and y rise together.
        for (int i = 1; i < 5; i++)
        {
            if (x + i >= sizeX || y + i >= sizeY)
            {
                break;
            }

            if (chess[x + i, y + i] == turn)
            {
                checkXY1++;
            }
            else
            {
                break;
            }
        }

        for (int i = 1; i < 5; i++)
        {
            if (x - i < 0 || y - i < 0)
            {
                break;
            }

            if (chess[x - i, y - i] == turn)
            {
                checkXY1++;
            }
            else
            {
                break;
            }
        }

        if (checkXY1 >= 4)
        {
            return true;
        }


        // 右上到左下
        int checkXY2 = 0;
        // On this diagonal, x rises as y falls.
        for (int i = 1; i < 5; i++)
        {
            if (x + i >= sizeX || y - i < 0)
            {
                break;
            }

            if (chess[x + i, y - i] == turn)
            {
                checkXY2++;
            }
            else
            {
                break;
            }
        }

        for (int i = 1; i < 5; i++)
        {
            if (x - i < 0 || y + i >= sizeY)
            {
                break;
            }

            if (chess[x - i, y + i] == turn)
            {
                checkXY2++;
            }
            else
            {
                break;
            }
        }

        if (checkXY2 >= 4)
        {
            return true;
        }

        // No line of five passes through (x, y).
        return false;
    }

    /// <summary>
    /// 切换15*15版本的棋盘
    /// </summary>
    public void updateGame()
    {
        // Switches to the 15 by 15 layout. The board array is replaced before the Chess lookup, so
        // the state is cleared even when that object is missing and the rest of the method is
        // skipped.
        sizeX = Config.chessboardSize_2;
        sizeY = Config.chessboardSize_2;
        chess = new string[sizeX, sizeY];

        // 棋盘切换
        GameObject chessObj = GameObject.Find("Chess");
        if (chessObj == null)
        {
            return;
        }

        // 四个按钮
        GameObject c0Obj = this.gameObject.transform.Find("C0").gameObject;
        // C0 and C1 are children of this object, placed at the layout's configured positions.
        c0Obj.transform.localPosition = new Vector3(Config.c0PositionX_2, Config.c0PositionY_2, 0);
        GameObject c1Obj = this.gameObject.transform.Find("C1").gameObject;
        c1Obj.transform.localPosition = new Vector3(Config.c1PositionX_2, Config.c1PositionY_2, 0);

        // 重置
        InputManager inputMgr = chessObj.GetComponent<InputManager>();
        // InputManager is given the new board size so that its grid matches the array.
        inputMgr.reset(Config.chessboardSize_2);

        // 相机调整
        Camera.main.orthographic = true;
        Camera.main.orthographicSize = Config.orthographicSize_2;

    }

    //切换19*19版本的棋盘
    private void recoverUpdateGame()
    {
        // Switches to the 19 by 19 layout in the same order as updateGame, and also replaces the
        // board sprite.
        sizeX = Config.chessboardSize_0;
        sizeY = Config.chessboardSize_0;
        chess = new string[sizeX, sizeY];

        // 棋盘切换
        GameObject chessObj = GameObject.Find("Chess");
        if (chessObj == null)
        {
            return;
        }

        //棋盘精灵切换
        SpriteRenderer chessSpriteRenderer = chessObj.GetComponent<SpriteRenderer>();
        Texture2D texture0 = (Texture2D)Resources.Load("ChessBG");
        // The new sprite takes the current sprite's texture rect as its region of ChessBG, with a
        // centred pivot.
        Sprite s = Sprite.Create(texture0, chessSpriteRenderer.sprite.textureRect, new Vector2(0.5f, 0.5f));
        chessSpriteRenderer.sprite = s;

        GameObject c0Obj = this.gameObject.transform.Find("C0").gameObject;
        c0Obj.transform.localPosition = new Vector3(Config.c0PositionX_0, Config.c0PositionY_0, 0);

        GameObject c1Obj = this.gameObject.transform.Find("C1").gameObject;
        c1Obj.transform.localPosition = new Vector3(Config.c1PositionX_0, Config.c1PositionY_0, 0);

        // 重置
        InputManager inputMgr = chessObj.GetComponent<InputManager>();
        inputMgr.reset(Config.chessboardSize_0);

        // 相机调整
        Camera.main.orthographic = true;
        Camera.main.orthographicSize = Config.orthographicSize_0;
    }

}
