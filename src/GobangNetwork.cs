/*
 * Runs the online match scene. Start initialises Nanolink with the static mode, then either loads
 * a saved match for playback (mode 0) or connects in random, LAN or code mode depending on the
 * static group. Update tracks the matching status and latency readout, FixedUpdate drives the
 * GobangClient, and a repeating invoke may try a second connect during random matching. UI buttons
 * route through onButtonClick by name to toggle windows under "UI", send give-up and emoji
 * commands through GameSerialize, and count losses in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement; 
using UnityEngine.UI;

public class GobangNetwork: MonoBehaviour
{
	/// <summary>
	/// Static so it survives scene reloads; the "load" button sets it to 0 before reloading, so the
	/// next Start takes the playback branch.
	/// </summary>
	public static int mode = 2;
	/// <summary>
	/// First argument to both random-mode connect calls and part of the logger session name.
	/// </summary>
	public static uint level = 1;
	/// <summary>
	/// Empty selects random matching, "9991" (set by the LAN button) selects the connect call with an
	/// empty string, and any other value is passed to connect as the code; OnDestroy branches the same way.
	/// </summary>
	public static string group = string.Empty;
	private bool isMatching;
	private GameObject ui;
	private GobangClient myClient;
	public Text latencyText;
	private string lastColor = string.Empty;  //记录上次颜色值，只有不一样的时候才更新视图
	private float lastLatencyTime;  //记录上次请求时间，1s更新一次
	private IEnumerator hideMessage;  //终止协程
	/// <summary>
	/// Countdown of shiftConnectMode ticks; the second connect is tried only when it reaches
	/// exactly zero.
	/// </summary>
	private int shiftConnectModeLimit;

	private void Start()
	{
		// Time.timeScale is global and outlives scene loads, so a previous playback speed is reset
		// here before mode is checked.
		Time.timeScale = 1;
		//获取UI
		ui = GameObject.Find ("UI");
		//初始化棋类
		myClient = new GobangClient ();
		//初始化网络
		Nanolink.NanoClient.init ("YOUR_APP_ID", mode);

		if (mode == 0) { //加载战报模式
			load ();
			// The stored integer is scaled by 4/100 in floating point: 25 gives 1.0 and 50 gives
			// 2.0. The result goes both to the client config and to Time.timeScale.
			int scale = Nanolink.NanoClient.getInt ("time-scale");
			float realScale = (float) scale * 4 / 100;
			Nanolink.NanoClient.config ("time-scale", "" + realScale);
			Time.timeScale = realScale;
			Obberel.AppLogger.onSubStart ("PVP-Playback");
		} else {
			Nanolink.NanoClient.config ("debug-level", "7");
			Nanolink.NanoClient.config ("time-machine", "true");
			//连接网络
			if (group == string.Empty) {
				Nanolink.NanoClient.connect (level, 0, 30000); //随机模式
				Obberel.AppLogger.onSubStart ("PVP-Level-" + level);
				//匹配机制 3秒 穿透 , 10秒 代理
				shiftConnectModeLimit = 20;
				//1秒检查一次
				CancelInvoke ("shiftConnectMode");
				// CancelInvoke just before keeps a single repeating invoke on this component. The
				// first tick runs at once and then every second, so the counter of 20 reaches zero
				// on the 20th tick, about 19 seconds after Start.
				InvokeRepeating ("shiftConnectMode", 0f, 1f);
			} else if (group == "9991") {
				Nanolink.NanoClient.connect (string.Empty, 30000); 
				Obberel.AppLogger.onSubStart ("PVP-Lan");

			} else {
				Nanolink.NanoClient.connect (group, 30000); //暗码模式
				Obberel.AppLogger.onSubStart ("PVP-Cipher");
			}
			isMatching = false;
		}
	}

	private void Update()
	{
		if (Nanolink.NanoClient.getStatus () == "matching") {
			isMatching = true;
		} else {
			isMatching = false;
		}
		UpdateSignal ();
	}

	private void FixedUpdate()
	{
		if (myClient != null) {
			myClient.doUpdate ();
		}
	}

	private void OnGUI()
	{
	}

	//更新信号图标
	private void UpdateSignal()
	{
		// Throttle: nothing is read until a second of real time, unaffected by timeScale, has
		// passed since lastLatencyTime.
		if (Time.realtimeSinceStartup - lastLatencyTime < 1)  //刷新时间间隔:1s
			return;
		// The raw value is divided by 1000, halved and floored: 250000 gives 250, then 125, shown
		// as "125 ms" in the yellow band. Negative results are clamped to 0.
		float latency= (float)Nanolink.NanoClient.getInt ("latency") / 1000;
		latency = (float)Math.Floor (latency / 2);  //去除2的倍数，避免频繁刷新
		if (latency<0)
			latency = 0;
		latencyText.text =  latency+" ms";
		string color = string.Empty;
		// A latency of exactly 0 matches no band and leaves color empty, the same as lastColor's
		// starting value.
		if (latency > 0 && latency < 120) {
			color = "G";
		}
		if (latency >= 120 && latency < 300) {
			color = "Y";
		}
		if (latency >= 300 ) {
			color = "R";
		}
		// Colors are repainted only when the band letter changes, and only then is lastLatencyTime
		// advanced.
		if (color == lastColor)
			return;
		updateSignalColor (latency);
		lastColor = color;
		lastLatencyTime = Time.realtimeSinceStartup;
	}

	//离开场景，断开网络连接
	private void OnDestroy()
	{
		// The client still holds the mode of the match that ends; the static one may already be
		// set for the next scene.
		if (Nanolink.NanoClient.getInt ("mode") == 0) {
			Obberel.AppLogger.onSubEnd ("PVP-Playback");
		} else if (group == string.Empty) {
			Obberel.AppLogger.onSubEnd ("PVP-Level-" + level);
		} else if (group == "9991") {
			Obberel.AppLogger.onSubEnd ("PVP-Lan");
		} else {
			Obberel.AppLogger.onSubEnd ("PVP-Cipher");
		}
		Nanolink.NanoClient.disconnect ();
	}

	//连接网络
	private void shiftConnectMode()
	{
		shiftConnectModeLimit--;
		if (shiftConnectModeLimit != 0)
			return;
		// Only a client still matching switches to the second connect call with 1 and 10000.
		// Either way the repeating invoke is cancelled, so the switch happens at most once.
		if (isMatching) {
			Nanolink.NanoClient.connect (level, 1, 10000); //随机模式-代理区
		}
		CancelInvoke ("shiftConnectMode");
	}

	//按钮按下
	public void onButtonClick(string name)
	{
		// Empty names are ignored, and names not in the switch do nothing.
		if (name == string.Empty)
			return;
		switch (name) {
			case "menu":  //菜单
				GameObject menuW = ui.transform.Find ("MenuWindows").gameObject;
				menuW.SetActive (true);
				// InputManager.skip is set while a modal window is open and cleared again by
				// "continue".
				InputManager.skip = true;
				break;
			case "continue":  //继续
				GameObject menuW1 = ui.transform.Find ("MenuWindows").gameObject;
				menuW1.SetActive (false);
				GameObject giveUpW1 = ui.transform.Find ("GiveUpWindows").gameObject;
				giveUpW1.SetActive (false);
				InputManager.skip = false;
				break;
			case "main":  //返回主菜单
				// Leaving mid-game adds a loss in PlayerPrefs before disconnecting; once
				// gameStarted is false, nothing is counted.
				if (GameManager.gameStarted) {
					PlayerPrefs.SetInt("chess_lose", PlayerPrefs.GetInt("chess_lose",0) + 1);
				}
				Nanolink.NanoClient.disconnect ();
				SceneManager.LoadScene("Main");
				break;
			case "retry":  //再来一局
				Nanolink.NanoClient.disconnect ();
				// Reloads the same scene by build index; the static mode, level and group are
				// kept, so the same kind of match starts again.
				SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
				break;
			case "closeResultWindows":  //关闭-比赛结果窗口"
				GameObject resultW = ui.transform.Find ("ResultWindows").gameObject;
				resultW.SetActive (false);
				break;
			case "closeErrorWindows":  //关闭-错误信息窗口"
				GameObject errorW = ui.transform.Find ("ErrorWindows").gameObject;
				errorW.SetActive (false);
				break;
			case "emojiBtn":  //显示表情窗口
				// Ignored while disconnected or when the client's mode is 0, as during playback.
				if (!Nanolink.NanoClient.isConnected () || Nanolink.NanoClient.getInt ("mode") == 0)
					return;
				GameObject emojiW = ui.transform.Find ("EmojiWindows").gameObject;
				bool emojiStatus = emojiW.activeSelf;
				emojiW.SetActive (!emojiStatus);
				// skip follows the window's new visibility: true when it opens, false when it
				// closes.
				InputManager.skip = !emojiStatus;
				break;
			case "shiftView":  //切换表情与语言
				GameObject emojiW1 = ui.transform.Find ("EmojiWindows").gameObject;
				GameObject phraseGrid = emojiW1.transform.Find ("Phrases").gameObject;
				GameObject emojiGrid = emojiW1.transform.Find ("Emojis").gameObject;
				bool phraseStatus = phraseGrid.activeSelf;
				phraseGrid.SetActive (!phraseStatus);
				emojiGrid.SetActive (phraseStatus);
				break;
			case "closeEmojiWindows":  //关闭表情窗口
				GameObject emojiW2 = ui.transform.Find ("EmojiWindows").gameObject;
				emojiW2.SetActive (false);
				break;
			case "undo":  //悔棋
				// The button is hidden before the Chess lookup, so it disappears even when no
				// Chess object exists.
				hideUndoBtn ();
				GameObject chess = GameObject.Find ("Chess");
				if (chess == null) 
					return;
				InputManager myInput = chess.GetComponent<InputManager> ();
				myInput.stopCoroutine ();
				myInput.undoPiece ();
				break;
			case "giveUp":  //显示-弃权确认窗口
				if (!Nanolink.NanoClient.isConnected () || Nanolink.NanoClient.getInt ("mode") == 0)
					return;
				GameObject giveUpW = ui.transform.Find ("GiveUpWindows").gameObject;
				giveUpW.SetActive (true);
				InputManager.skip = true;
				break;
			case "makeSureGiveUp":  //确认-弃权操作
				//发送弃权信息
				Hashtable give = new Hashtable ();
				give.Add ("name", "giveUp");
				// Boxed as a byte because toBytes unboxes "v" with a byte cast.
				give.Add ("v", (byte)1);
				Nanolink.NanoClient.send (GameSerialize.toBytes (give));
				//游戏判胜负
				GameManager.isOver = true;
				// Clearing gameStarted here keeps "main" and "quit" from adding a second loss for
				// this game.
				GameManager.gameStarted = false;
				//所有窗口关闭
				GameObject giveUpW2 = ui.transform.Find ("GiveUpWindows").gameObject;
				giveUpW2.SetActive (false);
				//显示弃权结果
				GameObject resultW1 = ui.transform.Find ("ResultWindows").gameObject;
				GameObject infoPanel = resultW1.transform.Find ("Result").gameObject;
				GameObject resultText = infoPanel.transform.Find ("GameOver").gameObject;
				resultText.GetComponent<Text> ().text = "再接再厉";
				resultW1.SetActive (true);
				//已下场数更新
				PlayerPrefs.SetInt("chess_lose", PlayerPrefs.GetInt("chess_lose",0) + 1);  
				//胜率计算
				GameObject gameObj = GameObject.Find ("Game");
				// A missing Game object or GameManager skips only the win-rate update; the loss
				// has already been recorded by then.
				if (gameObj == null) 
					return;
				GameManager gameManager = gameObj.GetComponent<GameManager> ();
				if (gameManager == null)
					return;
				gameManager.UpdateSelfWinRate ();
				break;
			case "load":
				// The connection is dropped and the recording saved before mode becomes 0 and the
				// scene reloads; Start then initialises in playback mode and calls load.
				Nanolink.NanoClient.disconnect ();
				save ();
				mode = 0;
				SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
				break;
			case "quit":  //游戏结束:退出
				if (GameManager.gameStarted) {
					PlayerPrefs.SetInt("chess_lose", PlayerPrefs.GetInt("chess_lose",0) + 1);  
				}
				Application.Quit ();
				break;
		} 
	}

	//显示错误提示信息
	public void onError(string tip)
	{
		// Only the first error is shown: once isOver is set, here or by a give-up, later errors
		// are dropped.
		if (GameManager.isOver)
			return;
		//显示错误提示窗口
		GameObject errorW = ui.transform.Find ("ErrorWindows").gameObject;
		GameObject errorInfo = errorW.transform.Find ("Error/ErrorTip").gameObject;
		errorInfo.GetComponent<Text> ().text = tip;
		errorW.SetActive (true);
		//游戏判胜负
		GameManager.isOver = true;
		GameManager.gameStarted = false;
	}

	//表情响应
	public void onEmojiClick(string name)
	{
		if (name == string.Empty)
			return;
		//发送表情
		Hashtable emoji = new Hashtable ();
		emoji.Add ("name", "emoji");
		// The button name is the emoji or phrase index as text. byte.Parse throws on non-numbers
		// or values over 255, and its byte type matches toBytes' unboxing.
		emoji.Add ("index", byte.Parse (name));
		Nanolink.NanoClient.send (GameSerialize.toBytes (emoji));
		//显示自己发布的表情和短语
		updateMessageView(GameManager.nickname, name);
		//表情窗口关闭
		GameObject emojiW = ui.transform.Find ("EmojiWindows").gameObject;
		emojiW.SetActive (false);
		InputManager.skip = false;
	}

	//保存战报
	private void save()
	{
		// Writes the recording only outside mode 0, so playing back a match never overwrites the
		// file that load reads.
		if (Nanolink.NanoClient.getInt ("mode") != 0) {
			string dirPath = Application.persistentDataPath;
			string fileName = "archives_file.dat";
			Nanolink.NanoClient.save (dirPath + "/" + fileName);  
		}
	}

	//加载战报
	private void load()
	{
		// Only loads in mode 0; Start calls this right after init, using the same path as save.
		if (Nanolink.NanoClient.getInt ("mode") != 0) 
			return;
		string dirPath = Application.persistentDataPath;
		string fileName = "archives_file.dat";
		Nanolink.NanoClient.load (dirPath + "/" + fileName);  
	}

	//更新信号图标视图 (0-120:绿;120-300:黄;300-:红)
	private void updateSignalColor(float latency)
	{
		GameObject latencyObj = ui.transform.Find ("Buttom/Latency").gameObject;
		Text latencyOut = latencyObj.GetComponent<Text> ();

		GameObject signalObj = ui.transform.Find ("Buttom/SignalIcon").gameObject;
		Image signalImg = signalObj.GetComponent<Image> ();

		if (latency > 0 && latency < 120) {
			latencyOut.color = new Color32 (0x22, 0x8B, 0x22, 0xFF);
			signalImg.color = new Color32 (0x22, 0x8B, 0x22, 0xFF);
		} 
		if (latency >= 120 && latency <300) {
			latencyOut.color = new Color32 (0xFF, 0x8C, 0x00, 0xFF);
			signalImg.color = new Color32 (0xFF, 0x8C, 0x00, 0xFF);
		}
		if (latency >= 300) {
			latencyOut.color = new Color32 (0xFF, 0x00, 0x00, 0xFF);
			signalImg.color = new Color32 (0xFF, 0x00, 0x00, 0xFF);
		}
	}

	//显示悔棋按钮
	public void showUndoBtn()
	{
		GameObject undoBtn = ui.transform.Find ("Buttom/Undo").gameObject;
		undoBtn.SetActive (true);
	}

	//隐藏悔棋按钮
	public void hideUndoBtn()
	{
		GameObject undoBtn = ui.transform.Find ("Buttom/Undo").gameObject;
		undoBtn.SetActive (false);
	}

	//视图交互()：昵称+表情或文字
	public void updateMessageView(string nickname,string name)
	{
		if (name == string.Empty)
			return;
		GameObject messageObj = ui.transform.Find ("MessageWindows").gameObject;
		messageObj.SetActive(true);
		GameObject emojiImgObj = messageObj.transform.Find ("Emoji").gameObject;
		emojiImgObj.SetActive(false);
		GameObject phraseObj = messageObj.transform.Find ("Phrase").gameObject;
		phraseObj.SetActive(false);

		GameObject nickNameObj = messageObj.transform.Find ("UName").gameObject;
		nickNameObj.GetComponent<Text>().text = nickname + ":";

		string phrase = string.Empty;  //如果名字是语言
		// Indexes "0" to "15" show an emoji image and "20" to "25" a fixed phrase; any other value
		// shows the window with only the nickname.
		switch (name) {
		case "0":
		case "1":
		case "2":
		case "3":
		case "4":
		case "5":
		case "6":
		case "7":
		case "8":
		case "9":
		case "10":
		case "11":
		case "12":
		case "13":
		case "14":
		case "15":
			emojiImgObj.SetActive(true);
			GameObject emojiChild = emojiImgObj.transform.Find ("EmojiIMG").gameObject;
			Image emojiImage = emojiChild.GetComponent<Image>();
			// The sprite is cut from the loaded texture using the current placeholder sprite's
			// rectangle, so each emoji_N texture must cover that rectangle.
			Texture2D tex=(Texture2D)Resources.Load("Emojis/emoji_"+name);
			Sprite sprite = Sprite.Create (tex, emojiImage.sprite.textureRect, new Vector2(0.5f,0.5f));
			emojiImage.overrideSprite = sprite;
			break;
		case "20":
			phrase = "棋艺不错嘛！";
			break;
		case "21":
			phrase = "快点啊，我等的花儿都谢了！";
			break;
		case "22":
			phrase = "小伙子，你要小心了！";
			break;
		case "23":
			phrase = "能不能专心下棋？";
			break;
		case "24":
			phrase = "下次再玩，我要先走了！";
			break;
		case "25":
			phrase = "不要走，决战到天亮！";
			break;
		}
		if (phrase != string.Empty) {
			phraseObj.SetActive(true);
			phraseObj.GetComponent<UnityEngine.UI.Text> ().text = phrase;
		}
		//每次都会终止旧的协程，重启新的协程，并带有2s的延迟
		if (hideMessage != null)
			StopCoroutine (hideMessage);
		hideMessage = hideMessageView (2f);
		StartCoroutine (hideMessage);
	}

	//协程：2秒后，自动隐藏对话视图
	private IEnumerator hideMessageView(float waitTime)
	{
		// WaitForSeconds uses scaled time, so during playback at timeScale 2.0 the message hides
		// after one real second.
		yield return new WaitForSeconds (waitTime);
		GameObject messageObj = ui.transform.Find ("MessageWindows").gameObject;
		messageObj.SetActive (false);
	}

	//显示版本更新信息
	public void showVersionUpdateInfo()
	{
		GameObject infoText = ui.transform.Find ("Buttom/GameUpdateInfo").gameObject;
		infoText.GetComponent<UnityEngine.UI.Text> ().text = CheckUpdate.updateInfo;
		infoText.SetActive (true);
	}

	public void showReconnectInfo(string info)
	{
		GameObject openingHint = ui.transform.Find ("OpeningHint").gameObject;
		openingHint.GetComponentInChildren<UnityEngine.UI.Text>().text = info;
		openingHint.SetActive (true);
	}

	public void hideReconnectInfo()
	{
		// The hide coroutine is neither kept nor cancelled, so a showReconnectInfo within 0.4
		// seconds of this call is still hidden when the wait ends.
		StartCoroutine (hideReconnectInfoWait(0.4f));
	}

	private IEnumerator hideReconnectInfoWait(float time)
	{
		yield return new WaitForSeconds (time);
		GameObject openingHint = ui.transform.Find ("OpeningHint").gameObject;
		openingHint.SetActive (false);
	}
}
