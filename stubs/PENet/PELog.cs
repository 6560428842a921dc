// Replacement of PEUtils, the logger that comes with PENet: written from its callers (GameRoot's
// LogConfig, the Log/ColorLog/Warn/Error calls in the scripts, NetSvc.KCPColorLog).
using System;
using System.Diagnostics;
using System.IO;
using PEUtils;

namespace PEUtils
{
    public enum LoggerType { Unity, Console }

    public enum LogColor { None, Red, Green, Blue, Yellow, Magenta, Cyan }

    public class LogConfig
    {
        public bool enableLog = true;
        public string logPrefix = "#";
        public bool enableTime = true;
        public bool enableThreadID = true;
        public bool enableTrace = false;
        public bool enableSave = false;
        public bool enableCover = true;
        public string savePath = Environment.CurrentDirectory;
        public string saveName = "PELog";
        public LoggerType loggerType = LoggerType.Console;
    }

    public static class PELog
    {
        private static LogConfig cfg = new LogConfig();
        private static readonly object writeLock = new object();

        public static void InitSettings(LogConfig config = null)
        {
            cfg = config ?? new LogConfig();
            if (cfg.enableCover && File.Exists(FilePath(cfg)))
            {
                File.Delete(FilePath(cfg));
            }
        }

        // The saved log is exactly savePath/saveName + ".log".
        private static string FilePath(LogConfig c)
        {
            return Path.Combine(c.savePath, c.saveName + ".log");
        }

        // level: 0 log, 1 warning, 2 error.
        internal static void Write(int level, object obj, LogColor color, string log, object[] args)
        {
            LogConfig c = cfg;
            if (!c.enableLog)
            {
                return;
            }
            string line = c.logPrefix;
            if (c.enableTime)
            {
                line += " " + DateTime.Now.ToString("HH:mm:ss.fff");
            }
            if (c.enableThreadID)
            {
                line += " ThreadID:" + Environment.CurrentManagedThreadId;
            }
            line = (line + " " + (obj == null ? "null" : obj.GetType().Name) + " >> "
                + (args != null && args.Length > 0 ? string.Format(log, args) : log)).TrimStart();
            if (level > 0 && c.enableTrace)
            {
                string[] frames = new StackTrace(2, true).ToString().Split('\n');
                line += "\nStackTrace:\n" + string.Join("\n", frames, 0, Math.Min(5, frames.Length)).TrimEnd();
            }
            lock (writeLock)
            {
                if (c.loggerType == LoggerType.Unity)
                {
                    if (level == 2)
                    {
                        UnityEngine.Debug.LogError(line);
                    }
                    else if (level == 1)
                    {
                        UnityEngine.Debug.LogWarning(line);
                    }
                    else
                    {
                        UnityEngine.Debug.Log(color == LogColor.None ? line : $"<color={color.ToString().ToLower()}>{line}</color>");
                    }
                }
                else
                {
                    if (level > 0 || color != LogColor.None)
                    {
                        Console.ForegroundColor = level == 2 ? ConsoleColor.Red : level == 1 ? ConsoleColor.Yellow : Enum.Parse<ConsoleColor>(color.ToString());
                    }
                    Console.WriteLine(line);
                    Console.ResetColor();
                }
                if (c.enableSave)
                {
                    try
                    {
                        Directory.CreateDirectory(c.savePath);
                        File.AppendAllText(FilePath(c), line + Environment.NewLine);
                    }
                    catch (IOException)
                    {
                        // the file is held elsewhere: the line still went to the logger
                    }
                }
            }
        }
    }
}

public static class ExtensionMethods
{
    public static void Log(this object obj, string log, params object[] args)
    {
        PELog.Write(0, obj, LogColor.None, log, args);
    }

    public static void ColorLog(this object obj, LogColor color, string log, params object[] args)
    {
        PELog.Write(0, obj, color, log, args);
    }

    public static void Warn(this object obj, string log, params object[] args)
    {
        PELog.Write(1, obj, LogColor.None, log, args);
    }

    public static void Error(this object obj, string log, params object[] args)
    {
        PELog.Write(2, obj, LogColor.None, log, args);
    }
}
