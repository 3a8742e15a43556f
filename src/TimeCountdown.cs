/*
 * Runs a 60-second turn timer for a two-player game and shows the seconds left on the label of
 * whichever side's turn it is. Start caches the two round-time labels under the UI object.
 * startInvokeRepeating then schedules a method by name, such as countdown, which lowers timeLimit
 * by one on each call and stops on game over or disconnect. When the count reaches zero outside
 * mode 0, a timeout by the local player sends a give-up message and shows the result window, while
 * a timeout by the opponent is reported as a network error.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 倒计时
/// </summary>
public class TimeCountdown : MonoBehaviour {

    //界面
    GameObject ui;
    //时间文本
    Text selfRoundTimeText,adversaryRoundTimeText;

    //限制时间
    [HideInInspector]
    public int timeLimit;

    // Use this for initialization
    void Start () {
        //界面
        ui = GameObject.Find("UI");

        GameObject selfRoundTimeTextObj = ui.transform.Find("Buttom/SelfInfo/RoundTime").gameObject;
        selfRoundTimeText = selfRoundTimeTextObj.GetComponent<Text>();

        GameObject adversaryRoundTimeTextObj = ui.transform.Find("Header/AdversaryInfo/RoundTime").gameObject;
        adversaryRoundTimeText =  adversaryRoundTimeTextObj.GetComponent<Text>();

        timeLimit = 60;
    }

    // Update is called once per frame
    void Update () {
		
	}


    void countdown()
    {
        // The decrement runs before the stop check, so the first tick after a restart shows 59.
        timeLimit--;

        if(GameManager.isOver || Nanolink.NanoClient.isDisconnect())
        {
            CancelInvoke("countdown");
            timeLimit = 60;
            return;
            
        }
        if(GameManager.curTurn == GameManager.userColor)
        {
            // Once a label turns red it stays red until resetRoundTime sets it back to black.
            if(timeLimit<=10)
            {
                selfRoundTimeText.color = Color.red;
            }
            selfRoundTimeText.text = timeLimit.ToString();
           
        }
        else
        {
            if(timeLimit<=10)
            {
                adversaryRoundTimeText.color = Color.red;
            }
            adversaryRoundTimeText.text = timeLimit.ToString();
        }


        //人机模式下不用网络数据
        if (Nanolink.NanoClient.getInt("mode", -1) == 0)
            return;

        // Mode 0 returned above, so only networked games act on a timeout here.
        if (timeLimit == 0)
        {
            // The repeat is cancelled and the count reset before the loser is decided, so neither
            // branch can fire twice.
            CancelInvoke("countdown");
            timeLimit = 60;
            if (GameManager.curTurn != GameManager.userColor)
            {
                if (!GameManager.isOver)
                {
                    //断开链接
                    GameObject gameObj = GameObject.Find("Game");
                    if (gameObj == null)
                        return;

                    GobangNetwork network = gameObj.GetComponent<GobangNetwork>();
                    if (network == null)
                        return;

                    network.onError("对手网络异常，超时断开");
                }
            }
            else
            {
                //通知服务器认输
                Hashtable tb = new Hashtable();
                tb.Add("name", "giveUp");
                tb.Add("v", (byte)1);
                // The give-up message is sent before the local game is marked over.
                Nanolink.NanoClient.send(GameSerialize.toBytes(tb), 255);
                
                GameManager.isOver = true;
                GameManager.gameStarted = false;

                //隐藏认输窗口
                GameObject giveUp_win = ui.transform.Find("GiveUpWindows").gameObject;
                giveUp_win.SetActive(false);

                //结果弹出框
                GameObject resultWin = ui.transform.Find("ResultWindows").gameObject;
                GameObject result = resultWin.transform.Find("Result").gameObject;


                GameObject tip = result.transform.Find("GameOver").gameObject;
                tip.GetComponent<Text>().text = "回合超时";

                resultWin.SetActive(true);

                //记录分数
                PlayerPrefs.SetInt("chess_lose", PlayerPrefs.GetInt("chess_lose", 0) + 1);

                //更新本地玩家胜率
                GameObject gameObj = GameObject.Find("Game");
                // If the Game object or its GameManager is missing, the loss is still counted but
                // the win rate is left as it was.
                if (gameObj == null)
                {
                    return;
                }

                GameManager manager = gameObj.GetComponent<GameManager>();
                if (manager == null)
                {
                    return;
                }

                manager.UpdateSelfWinRate();
            }
        }

    }


    public void startInvokeRepeating(string name,float time, float repeatRate)
    {
        // Any running schedule with the same name is cancelled first, so two repeats never run at
        // once and the count restarts at 60.
        if (IsInvoking(name))
        {
            CancelInvoke(name);
        }
        timeLimit = 60;
        InvokeRepeating(name, time, repeatRate);
    }

    public void stopInvokeRepeating(string name)
    {
        if(IsInvoking(name))
        {
            CancelInvoke(name);
            // timeLimit is reset only when something was actually being invoked.
            timeLimit = 60;
        }
    }

    public void resetRoundTime()
    {
        // Colours and text are reset on both labels, whichever side's turn just ended.
        selfRoundTimeText.color = Color.black;
        selfRoundTimeText.text = "60";


        adversaryRoundTimeText.color = Color.black;
        adversaryRoundTimeText.text = "60";

        timeLimit = 60;
    }

}
