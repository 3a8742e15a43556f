/*
 * Runs the main menu. It shows login or mode selection depending on whether a nickname is saved,
 * handles menu buttons by name and collects a four-digit room code. Each mode button sets the
 * static GobangNetwork mode, group or level before loading the "PVP" scene, so those statics carry
 * the choice into that scene. onNumClick and the code buttons share cipherLen, the count of filled
 * slots Cipher1 to Cipher4, which must reach 4 before cipherMatch goes on.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Obberel;


public class UIManager : MonoBehaviour
{
	private GameObject ui;
	/// <summary>
	/// Number of filled code slots, 0 to 4; the next digit goes into slot cipherLen+1 and backspace
	/// clears slot cipherLen.
	/// </summary>
	private int cipherLen;

	// 读玩家昵称
	void Start()
	{
		ui = GameObject.Find("UI");
		cipherLen = 0;

		// PlayerPrefs.GetString returns an empty string when the key is absent, which shows the
		// login panel.
		String nickname = PlayerPrefs.GetString("nickname");
		if (nickname == String.Empty)
		{
			GameObject login = ui.transform.Find("Main").gameObject;
			login.SetActive(true);
		}
		else
		{
			GameManager.nickname = nickname;

			// 跳过登录
			GameObject login = ui.transform.Find("Main").gameObject;
			login.SetActive(false);

			GameObject mode = ui.transform.Find("Mode").gameObject;
			mode.SetActive(true);
		}

		Time.timeScale = 1;
	}

	void Update()
	{
		// Android平台监听返回键退出
		if (Application.platform == RuntimePlatform.Android &&
			Input.GetKeyUp(KeyCode.Escape))
		{
			Application.Quit();
		}
	}

	/// <summary>
	/// Unknown names match no case and do nothing.
	/// </summary>
	public void onButtonClick(String name)
	{	
		if (name == String.Empty) return;

		switch (name)
		{
			// 登入界面
			case "login":
				{
					GameObject Main = ui.transform.Find("Main").gameObject;
					GameObject input = Main.transform.Find("InputField/Text").gameObject;
					GameObject err_tip = Main.transform.Find("ErrorTip").gameObject;

					// An empty nickname only shows the error tip and stays on the login panel.
					String nickname = input.GetComponent<Text>().text;
					if (nickname == String.Empty)
					{
						err_tip.SetActive(true);
					}
					else
					{
						GameManager.nickname = nickname;
						PlayerPrefs.SetString("nickname", nickname);

						err_tip.SetActive(false);
						Main.SetActive(false);
						// 显示GameMode界面
						GameObject mode = ui.transform.Find("Mode").gameObject;
						mode.SetActive(true);
					}
				}
				break;

			// level模式
			case "level":
				{
					// Level mode uses no group and a fixed level of 8.
					GobangNetwork.mode = 2;
					GobangNetwork.group = String.Empty;
					GobangNetwork.level = 8;
					// 进入下一个场景
					SceneManager.LoadScene("PVP");
				}
				break;

			// gobang5匹配房间
			case "cipher":
				{
					GameObject cipherWindows = ui.transform.Find("CipherWindows").gameObject;
					cipherWindows.SetActive(true);

					// cipherMatch saves only after all four slots are filled, so the stored code
					// has four characters to copy back into the slots.
					String tmpGroup = PlayerPrefs.GetString("cipherStr", String.Empty);
					if (tmpGroup != String.Empty)
					{
						GameObject cipherList = ui.transform.Find("CipherWindows/CipherPanel/CipherList").gameObject;
						for (int i=1; i<=4; i++)
						{
							GameObject tmpCipher = cipherList.transform.Find("Cipher" + i).gameObject;
							tmpCipher.GetComponentInChildren<Text>().text = tmpGroup[i-1].ToString();
						}
						// Marks the slots as full, so cipherMatch works without retyping.
						cipherLen = 4;
					}
				}
				break;

			// 退出暗号输入框
			case "closeCipherWindows":
				{
					GameObject cipherWindows = ui.transform.Find("CipherWindows").gameObject;
					cipherWindows.SetActive(false);
				}
				break;

			case "cipherMatch":
				{
					// 检查暗号位数
					if (cipherLen != 4)
						return;

					// 获得本地编辑的密码
					String tmpGroup = String.Empty;
					GameObject cipherList = ui.transform.Find("CipherWindows/CipherPanel/CipherList").gameObject;
					for (int i=1; i<=4; i++)
					{
						GameObject tmpCipher = cipherList.transform.Find("Cipher" + i).gameObject;
						tmpGroup += tmpCipher.GetComponentInChildren<Text>().text;
					}

					// 保存当前密码场景
					GobangNetwork.mode = 2;
					GobangNetwork.group = tmpGroup;
					PlayerPrefs.SetString("cipherStr", tmpGroup);

					// 进入下一个场景
					SceneManager.LoadScene("PVP");
				}
				break;

			// gobang5进入局域网
			case "lan":
				{
					GobangNetwork.mode = 2;
					// LAN play always joins the same fixed group.
					GobangNetwork.group = "9991";
					SceneManager.LoadScene("PVP");
				}
				break;
		}
	}

	/// <summary>
	/// "c" clears all slots, "&lt;" removes the last digit, digits append; any other name is
	/// ignored.
	/// </summary>
	public void onNumClick(String name)
	{
		if (name == String.Empty) return;
		
		GameObject cipherList = ui.transform.Find("CipherWindows/CipherPanel/CipherList").gameObject;

		// 清空暗号
		if (name == "c")
		{
			for (int i=1; i<=4; i++)
			{
				GameObject tmpCipher = cipherList.transform.Find("Cipher" + i).gameObject;
				tmpCipher.GetComponentInChildren<Text>().text = String.Empty;
			}
			cipherLen = 0;
			return;
		}

		if (name == "<")
		{
			if (cipherLen == 0)
				return;

			// Example: with cipherLen at 3, Cipher3 is cleared and the count drops to 2.
			GameObject tmpCipher = cipherList.transform.Find("Cipher" + cipherLen).gameObject;
			tmpCipher.GetComponentInChildren<Text>().text = String.Empty; // 清除当前显示的数字
			cipherLen--;
			return;
		}

		// 暗号输入栏是否满
		if (cipherLen == 4)
			return;

		switch (name)
		{
			case "1":
			case "2":
			case "3":
			case "4":
			case "5":
			case "6":
			case "7":
			case "8":
			case "9":
			case "0":
				// Example: with cipherLen at 1, it becomes 2 and the digit is written into
				// Cipher2.
				cipherLen++;
				GameObject cipher = cipherList.transform.Find("Cipher" + cipherLen).gameObject;
				cipher.GetComponentInChildren<Text>().text = name;
				break;
		}
	}
}
