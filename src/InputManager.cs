/*
 * Turns a mouse click on the board into a grid cell, places the piece at once and sends the move
 * to the network only after a two-second wait, so the player can still take it back. setPiece
 * creates the prefab looked up by turn name, marks the cell as taken, moves the single "Sign"
 * marker and passes the turn on through shiftTurn. The pending move sits in indexX, indexY and
 * myTurn, which both the delayed coroutine and undoPiece read. undoPiece also relies on lastObj
 * and prevX/prevY recorded by setPiece. reset has to run whenever the board size changes, so that
 * cell size and the occupancy array match.
 */
using System;
using System.Collections;
using UnityEngine;
using Nanolink;
using Obberel;

public class InputManager : MonoBehaviour
{
	// 棋盘格子
	public static int sizeX = Config.chessboardSize_0;
	public static int sizeY = Config.chessboardSize_0;

	// 棋盘定位点，用于计算格子大小与落子位置
	public Transform c0;
	public Transform c1;
	public Transform pieces;

	// 棋子预制体
	public GameObject[] piece;
	/// <summary>
	/// Keyed by prefab name, so setPiece needs prefabs named exactly as the turn strings ("Black",
	/// "White") plus one named "Sign".
	/// </summary>
	public Hashtable pieceHash;

	private float cellSizeX;
	private float cellSizeY;
	// 判断落子位置
	private bool[,] isSet;

	// 单机测试模式
	public static bool skip = false;

	public AudioClip clipChess;

	// 记录上一步动作，主要用于悔棋
	private String myTurn;
	/// <summary>
	/// Last cell clicked by the local player, read later by undoWait when sending and by undoPiece
	/// when clearing.
	/// </summary>
	private int indexX, indexY;
	private GameObject lastObj;

	private IEnumerator coroutine;
	/// <summary>
	/// Cell of the opponent's latest move, -1 until one exists; undoPiece puts the marker back
	/// there.
	/// </summary>
	private int prevX = -1;
	private int prevY = -1;

	private void Awake()
	{
		skip = false;

		// 使用名称当Key，可以直接根据名称获取棋子。
		pieceHash = new Hashtable();
		foreach (GameObject go in piece)
		{
			// Hashtable.Add throws on a duplicate prefab name.
			pieceHash.Add(go.name, go);
		}

		// 计算每个格子的大小
		// 两个点间距 / 格子数 = 格子单位大小
		cellSizeX = (c1.position.x - c0.position.x) / sizeX;
		cellSizeY = (c1.position.y - c0.position.y) / sizeY;

		// 初始化落子数组
		isSet = new bool[sizeX, sizeY];
		for (int i = 0; i < sizeX; i++)
		{
			for (int j = 0; j < sizeY; j++)
			{
				isSet[i, j] = false;
			}
		}
	}

	void Update()
	{
		// 单机测试模式
		if (skip == true)
			return;

		if (NanoClient.isConnected() == false)
			return;

		// Mode 0 takes no board clicks here.
		if (NanoClient.getInt("mode", -1) == 0)
			return;

		if (GameManager.isOver)
			return;

		// 不是我的回合
		if (GameManager.curTurn != GameManager.userColor)
			return;

		// 点击鼠标
		if (Input.GetMouseButtonDown(0))
		{
			// 点击棋盘上的位置
			RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
			if (hit)
			{
				// 获得鼠标对于棋盘的坐标
				indexX = (int)Math.Round((hit.point.x - c0.transform.position.x) / cellSizeX, MidpointRounding.AwayFromZero);
				indexY = (int)Math.Round((hit.point.y - c0.transform.position.y) / cellSizeY, MidpointRounding.AwayFromZero);
				// 检查边界与是否已经下过
				if ((indexX >= 0 && indexX < sizeX) && (indexY >= 0 && indexY < sizeY) && (isSet[indexX, indexY] == false))
				{
					// 显示本地悔棋按钮
					GameObject gameObj = GameObject.Find("Game");
					GobangNetwork gobangNetwork = gameObj.GetComponent<GobangNetwork>();
					gobangNetwork.showUndoBtn();
					// 记录这一步落子
					myTurn = GameManager.curTurn;
					// 落子
					setPiece(indexX, indexY, myTurn);

					// 延时2秒的等待时间，超过2秒将隐藏悔棋。
					coroutine = undoWait(2f);
					StartCoroutine(coroutine);
				}
			}
		}
	}

	/// <summary>
	/// After waitTime, sends the move as a serialized hashtable, records it in GameManager and
	/// hides the undo button.
	/// </summary>
	IEnumerator undoWait(float waitTime)
	{
		// 等待一段时间后发送数据，预留一段时间给客户端悔棋
		yield return new WaitForSeconds(waitTime);

		// 本地记录后发送数据
		Hashtable msg = new Hashtable();
		msg.Add("name", "piece");
		msg.Add("x", indexX);
		msg.Add("y", indexY);
		msg.Add("turn", myTurn);
		NanoClient.send(GameSerialize.toBytes(msg), 255);
		updateChess(indexX, indexY, myTurn);

		// 隐藏本地悔棋按钮
		GameObject gameObj = GameObject.Find("Game");
		GobangNetwork gobangNetwork = gameObj.GetComponent<GobangNetwork>();
		gobangNetwork.hideUndoBtn();
	}

	// 停止延时发送落子的协程
	public void stopCoroutine()
	{
		StopCoroutine(coroutine);
	}

	public void reset(int size)
	{
		// 将棋盘置位后设置棋盘大小
		sizeX = size;
		sizeY = size;
		cellSizeX = (c1.position.x - c0.position.x) / sizeX;
		cellSizeY = (c1.position.y - c0.position.y) / sizeY;

		// 清空棋盘记录
		isSet = new bool[sizeX, sizeY];
		for (int i = 0; i < sizeX; i++)
		{
			for (int j = 0; j < sizeY; j++)
			{
				isSet[i, j] = false;
			}
		}
	}

	// x, y在范围内
	// turn为Black或White
	public void setPiece(int x, int y, string turn)
	{
		if (GameManager.isOver)
			return;

		// 根据棋盘尺寸设置棋子大小
		float adjust = Config.pieceScale_2;
		float adjustSign = Config.signScale_2;

		// 如果棋盘改变就设置棋子缩放比例
		if (GameManager.gameVersion == Config.gameVersion)
		{
			adjust = Config.pieceScale_2;
			adjustSign = Config.signScale_2;
		}
		else
		{
			adjust = Config.pieceScale_0;
			adjustSign = Config.signScale_0;
		}

		// 消除上一个标记
		GameObject signObj = GameObject.Find("Sign");
		if (signObj != null)
		{
			Destroy(signObj);
		}

		// 在事先设置的几个点位置之间插值
		Vector3 v = c0.transform.position + new Vector3(x * cellSizeX, y * cellSizeY, 0);

		// 落子到棋盘
		GameObject newPiece = (GameObject)Instantiate(pieceHash[turn] as GameObject, v, Quaternion.identity);
		newPiece.transform.localScale = new Vector3(adjust, adjust, 1.0f);
		newPiece.transform.SetParent(pieces);
		lastObj = newPiece;

		// 记录本地棋盘
		isSet[x, y] = true;

		// 显示落子标记
		signObj = (GameObject)Instantiate(pieceHash["Sign"] as GameObject, v, Quaternion.identity);
		signObj.transform.localScale = new Vector3(adjustSign, adjustSign, 1.0f);
		signObj.transform.SetParent(pieces);
		signObj.name = "Sign";

		// Only opponent moves update prevX/prevY, so an undo restores the marker onto the
		// opponent's last piece.
		if (GameManager.userColor != turn)
		{
			prevX = x;
			prevY = y;
		}

		// 切换回合
		shiftTurn(turn);

		// 播放落子音效
		if (clipChess != null)
		{
			AudioSource.PlayClipAtPoint(clipChess, transform.position);
		}
	}

	/// <summary>
	/// Reverses only the last local move: frees cell indexX/indexY, destroys lastObj and hands the
	/// turn back to the user.
	/// </summary>
	public void undoPiece()
	{
		// 设置回合
		GameManager.curTurn = GameManager.userColor;

		// 删除棋盘记录
		isSet[indexX, indexY] = false;
		// 消除前进记号
		GameObject signObj = GameObject.Find("Sign");
		if (signObj != null)
		{
			Destroy(signObj);
		}
		// 消除棋子
		if (lastObj != null)
		{
			Destroy(lastObj);
		}

		// 没有记录表示第一步落子
		if ((prevX == -1) || (prevY == -1))
		{
			return;
		}

		// 重新插入退步标记
		Vector3 v = c0.transform.position + new Vector3(prevX * cellSizeX, prevY * cellSizeY, 0);
		signObj = (GameObject)Instantiate(pieceHash["Sign"] as GameObject, v, Quaternion.identity);
		// 标记大小与setPiece相同，随棋盘而定
		float adjustSign = (GameManager.gameVersion == Config.gameVersion) ? Config.signScale_2 : Config.signScale_0;
		signObj.transform.localScale = new Vector3(adjustSign, adjustSign, 1.0f);
		signObj.transform.SetParent(pieces);
		signObj.name = "Sign";
	}

	/// <summary>
	/// The countdown starts 2 seconds late when curTurn is still the user's colour, which is the
	/// case right after a local move; any other turn string leaves curTurn unchanged.
	/// </summary>
	public void shiftTurn(string turn)
	{
		// 获取倒计时组件
		GameObject uiObj = GameObject.Find("UI");
		TimeCountdown timeCountdown = uiObj.GetComponent<TimeCountdown>();
		// 重置倒计时回合时间
		timeCountdown.resetRoundTime();
		// 我方回合延时2秒开始倒计时
		if (GameManager.curTurn == GameManager.userColor)
		{
			timeCountdown.startInvokeRepeating("countdown", 2, 1);
		}
		else
		{
			timeCountdown.startInvokeRepeating("countdown", 0, 1);
		}

		if (turn == "Black")
		{
			GameManager.curTurn = "White";
		}
		if (turn == "White")
		{
			GameManager.curTurn = "Black";
		}
	}


	/// <summary>
	/// Does nothing if the "Game" object or its GameManager is missing.
	/// </summary>
	private void updateChess(int x, int y, String turn)
	{
		// 获取GameObj
		GameObject gameObj = GameObject.Find("Game");
		if (gameObj == null)
			return;

		// 获取GameManager对象
		GameManager gameManager = gameObj.GetComponent<GameManager>();
		if (gameManager == null)
			return;

		// 设置棋盘值
		gameManager.updateChess(x, y, turn);
	}
}
