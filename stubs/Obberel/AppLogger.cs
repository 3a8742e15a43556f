// Stand-in for Obberel's AppLogger statistics SDK: each call the real SDK would report is written
// as one line to AppLogger.log in the persistent data folder. Remote settings come, once
// enableOnlineConfig has been called, from the key=value file named by OBBEREL_CONFIG (default:
// onlineconfig.txt beside the build).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Obberel
{
    public static class AppLogger
    {
        static Dictionary<string, string> onlineConfig;

        static void log(string line)
        {
            File.AppendAllText(Path.Combine(Application.persistentDataPath, "AppLogger.log"), DateTime.Now.ToString("s") + " " + line + "\n");
        }

        public static void init(string appKey, string channel) { log("init " + appKey + " " + channel); }

        public static void enableOnlineConfig()
        {
            string path = Environment.GetEnvironmentVariable("OBBEREL_CONFIG");
            if (string.IsNullOrEmpty(path)) path = Path.Combine(AppContext.BaseDirectory, "onlineconfig.txt");
            onlineConfig = new Dictionary<string, string>();
            if (!File.Exists(path)) return;
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) onlineConfig[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public static void enableCrashReport()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => log("crash " + e.ExceptionObject);
        }

        public static string getOnlineConfig(string key, string defaultValue)
        {
            string value;
            return onlineConfig != null && onlineConfig.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void onStart() { log("onStart"); }
        public static void onEnd() { log("onEnd"); }
        public static void onExit() { log("onExit"); }
        public static void onSubStart(string name) { log("onSubStart " + name); }
        public static void onSubEnd(string name) { log("onSubEnd " + name); }
        public static void onEvent(string eventId, string label) { log("onEvent " + eventId + " " + label); }
        public static void setStatus(string key, int value, bool increase) { log("setStatus " + key + " " + value + " " + increase); }
    }
}
