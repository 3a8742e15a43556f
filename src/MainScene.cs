/*
 * Initialises AppLogger with its key and channel, then enables remote settings and crash
 * reporting. After that it shows the remote poweredByText setting, so that text only loads once
 * the settings are enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Obberel;

public class MainScene : MonoBehaviour
{

    /// <summary>
    /// Set in the inspector; Start writes the remote setting into it, with string.Empty passed as
    /// the fallback.
    /// </summary>
    public Text PoweredByText;  //Powered by

    // Use this for initialization
    void Start()
    {
        //数据统计初始化
        AppLogger.init("YOUR_APP_KEY", "TapTap");
        //最大化利用在线参数（onlineconfig）。对常规设置的全局、版本、用户进行回调、控制统计过滤。
        AppLogger.enableOnlineConfig();
        //自动捕获未处理异常。
        AppLogger.enableCrashReport();

        //读取配置表的更新
        UpdatePoweredBy();
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// 读取配置表的更新
    /// </summary>
    void UpdatePoweredBy()
    {
        //Powered by
        PoweredByText.text = AppLogger.getOnlineConfig("poweredByText", string.Empty);
    }

}
