/*
 * Forwards Unity application lifecycle events to the AppLogger statistics session. A session
 * starts on Awake and again when the app returns from a pause, ends when the app pauses, and is
 * closed on quit. The object survives scene loads, so it keeps receiving these events for the
 * whole run.
 */
using Obberel;
using UnityEngine;

namespace Obberel
{
    /// <summary>
    /// 天梯数据统计接口 for Unity3D
    /// </summary>
    public class AppLoggerBehaviour : MonoBehaviour
    {
        //////////////////////////////////
        //
        // Unity3D 事件
        //
        //////////////////////////////////

        private static bool _pauseStatus = false;

        /// <summary>
        /// 应用程序的Awake方法
        /// </summary>
        void Awake()
        {
            // The flag is static, so every instance shares it, and an Awake that runs while the
            // app is paused does not open a second session.
            if (!_pauseStatus)
            {
                AppLogger.onStart();
            }
        }

        /// <summary>
        /// 应用程序的Start事件
        /// </summary>
        void Start()
        {
            DontDestroyOnLoad(transform.gameObject);
        }

        /// <summary>
        /// 应用程序暂停、休眠、后台托管的事件
        /// 由Unity3D回调操作系统，可以检测到
        /// </summary>
        /// <param name="pauseStatus">暂停状态</param>
        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                AppLogger.onEnd();
            }
            else if (_pauseStatus != pauseStatus)
            {
                AppLogger.onStart();
            }

            _pauseStatus = pauseStatus;
        }

        /// <summary>
        /// 应用程序退出事件
        /// </summary>
        void OnApplicationQuit()
        {
            AppLogger.onExit();
        }
    } // end of class AppLoggerBehaviour
} // end of namespace obberel
