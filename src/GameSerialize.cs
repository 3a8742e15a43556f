/*
 * Converts game commands between a Hashtable, keyed by "name" plus that command's fields, and a
 * byte buffer, using the NanoBuffers writer and reader. toBytes writes a leading command code and
 * then the command's fields. fromBytes reads the code back and rebuilds the same keys. The two
 * methods must therefore write and read each command's fields in the same order and with the same
 * types.
 */
using System.Collections;
using UnityEngine;

public class GameSerialize : MonoBehaviour 
{
	//命令常量
	private const byte CMD_HANDSHAKE = 0x00;//握手指(昵称+版本号)
	private const byte CMD_PIECE = 0x01;//落棋指令(x+y+turn)
	private const byte CMD_LOSE = 0x02;//认输指令(byte)
	private const byte CMD_EMOJI = 0x03;//表情指令(byte)
	private const byte CMD_GAMEVERSION = 0x04;//游戏版本号(4个字节)
	private const byte CMD_GIVEUP = 0x05;//弃權
	private const byte CMD_OFFENSIVE = 0x06;//进攻方指令(byte)
	private const byte CMD_WINRATE = 0x07;//胜率

	//值转字节
	public static byte[] toBytes (Hashtable values) {
		// Byte-valued fields ("v", "index") are unboxed with a byte cast, so callers must store a
		// real byte; a boxed int there throws InvalidCastException. Field order, such as x, y,
		// turn for a piece, must match the reads in fromBytes.
		NanoBuffers.NanoWriter writer = new NanoBuffers.NanoWriter(0);
		string name = (string)values["name"];
		switch (name) {
			case "handshake":
				writer.putInt(CMD_HANDSHAKE).putString((string)values["v"]);
				break;
			case "piece":
				writer.putInt(CMD_PIECE).putInt((int)values["x"]).putInt((int)values["y"]).putString((string)values["turn"]);
				break;
			case "lose":
				writer.putInt(CMD_LOSE).putInt((byte)values["v"]);
				break;
			case "emoji":
				writer.putInt(CMD_EMOJI).putInt((byte)values["index"]);
				break;
			case "gameVersion":
				writer.putInt(CMD_GAMEVERSION).putInt((int)values["version"]);
				break;
			case "giveUp":
				writer.putInt(CMD_GIVEUP).putInt((byte)values["v"]);
				break;
			case "offensive":
				writer.putInt(CMD_OFFENSIVE).putInt((byte)values["v"]);
				break;
			case "winRate":
				writer.putInt(CMD_WINRATE).putInt((int)values["rate"]);
				break;
			// An unknown name writes nothing, not even a command code, and the untouched writer's
			// bytes are still returned.
			default:
				Debug.Log ("GameSerialize::toBytes 未支持的命令: " + name);
				break;
		}
		return writer.getBytes();
	}

	//字节转值
	public static Hashtable fromBytes(byte[] buf) {
		// A buffer from toBytes decodes back to the same key names, with byte fields coming back
		// as bytes and int fields as ints.
		NanoBuffers.NanoReader reader = new NanoBuffers.NanoReader(buf);
		Hashtable values = new Hashtable();
		byte cmd;
		// The command code is read first and decides which fields follow; a code outside the
		// switch leaves the rest of the buffer unread.
		reader.getInt(out cmd);
		switch(cmd)
		{
		case CMD_HANDSHAKE:
			string nickname;
			reader.getString(out nickname);
			values.Add("name", "handshake");
			values.Add("v", nickname);
			break;
		case CMD_PIECE:
			int x;
			int y;
			string turn;
			reader.getInt(out x);
			reader.getInt(out y);
			reader.getString(out turn);
			values.Add("name", "piece");
			values.Add("x", x);
			values.Add("y", y);
			values.Add("turn", turn);
			break;
		case CMD_LOSE:
			byte loseColor;
			reader.getInt(out loseColor);
			values.Add("name", "lose");
			values.Add("v", loseColor);
			break;
		case CMD_EMOJI:
			byte emojiIndex;
			reader.getInt(out emojiIndex);
			values.Add ("name", "emoji");
			values.Add ("index", emojiIndex);
			break;
		case CMD_GAMEVERSION:
			int gameVersion;
			reader.getInt(out gameVersion);
			values.Add ("name", "gameVersion");
			values.Add ("version", gameVersion);
			break;
		case CMD_GIVEUP:
			byte giveUpStatus;
			reader.getInt(out giveUpStatus);
			values.Add ("name", "giveUp");
			values.Add ("v", giveUpStatus);
			break;	
		case CMD_OFFENSIVE:
			byte offensive;
			reader.getInt (out offensive);
			values.Add ("name", "offensive");
			values.Add ("v", offensive);
			break;
		case CMD_WINRATE:
			int winRate;
			reader.getInt (out winRate);
			values.Add ("name", "winRate");
			values.Add ("rate", winRate);
			break;
		// Unknown codes yield an empty table with no "name" key, so a caller reading
		// values["name"] gets null.
		default:
			Debug.Log ("GameSerialize::fromBytes 未支持的命令: " + cmd);
			break;
		}
		return values;
    }
}
