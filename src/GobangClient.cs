/*
 * The game's link between Nanolink and GameManager. GobangNetwork.Start creates it and its
 * FixedUpdate calls doUpdate, which follows the client status (paired, reconnecting, lost) and
 * hands every received message to the GameManager on "Game". In playback (mode 0) it sends nothing
 * and shows no error.
 */
using System.Collections;
using UnityEngine;
using Nanolink;

public class GobangClient
{
	private string lastStatus = string.Empty;  //上次的连接状态，只在变化时处理

	public void doUpdate ()
	{
		GameObject game = GameObject.Find ("Game");
		if (game == null)
			return;
		GobangNetwork network = game.GetComponent<GobangNetwork> ();
		bool live = NanoClient.getInt ("mode") != 0;
		string status = NanoClient.getStatus ();
		if (status != lastStatus && live) {
			if (status == "connected") {
				if (lastStatus == "reconnecting")
					network.hideReconnectInfo ();
				if (!GameManager.isOver)
					GameManager.gameStarted = true;
				//配对成功：版本号、握手(昵称)、胜率
				Hashtable version = new Hashtable ();
				version.Add ("name", "gameVersion");
				version.Add ("version", Config.gameVersion);
				NanoClient.send (GameSerialize.toBytes (version), 255);
				Hashtable handshake = new Hashtable ();
				handshake.Add ("name", "handshake");
				handshake.Add ("v", GameManager.nickname);
				NanoClient.send (GameSerialize.toBytes (handshake), 255);
				Hashtable rate = new Hashtable ();
				rate.Add ("name", "winRate");
				rate.Add ("rate", GameManager.winRate);
				NanoClient.send (GameSerialize.toBytes (rate), 255);
			} else if (status == "reconnecting") {
				network.showReconnectInfo ("网络重连中...");
			} else if (status == "disconnected") {
				// Still matching when it ended means nobody was found; otherwise the peer or the link is gone.
				network.onError (lastStatus == "matching" ? "匹配超时，请稍后再试" : "对手已断开连接");
			}
		}
		lastStatus = status;

		//收到的消息交给GameManager
		GameManager gameManager = game.GetComponent<GameManager> ();
		byte[] data;
		byte fromIndex;
		while (NanoClient.recv (out data, out fromIndex)) {
			gameManager.recvMessage (GameSerialize.fromBytes (data), fromIndex);
		}
	}
}
