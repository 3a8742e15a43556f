/*
 * Reads two remote settings at start into statics that GameManager reads during the handshake:
 * updateGame as an integer flag and updateInfo as text.
 */
using UnityEngine;
using Obberel;
using System;


public class CheckUpdate : MonoBehaviour {

    public static int versionUpdate;
    public static string updateInfo;

    // Use this for initialization
    void Start () {

        //游戏有配置更新
        if (AppLogger.getOnlineConfig("updateGame", string.Empty) != string.Empty)
        {
            versionUpdate = Int32.Parse(AppLogger.getOnlineConfig("updateGame", string.Empty));
        }

        //获得服务器配置信息
        updateInfo = AppLogger.getOnlineConfig("updateInfo", string.Empty);


    }
}
