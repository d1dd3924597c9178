/*
 * Appends timestamped lines to a daily log file in a directory chosen at runtime. SetEnv must run
 * before WriteLine; until then each WriteLine call returns without writing. Both methods take the
 * same lock, so writes and environment changes never interleave.
 */
using System;
using System.IO;

namespace AICameraCommon.Log
{

    public static class GenetecLogger
    {
        public class LogEnvironment
        {
            public string LogPath { get; set; }
            public string FilePrefix { get; set; }
        }

        private static LogEnvironment s_logEnv = null;
        private static readonly object s_lock = new object();

        public static void SetEnv(string logPath, string filePrefix)
        {
            lock (s_lock)
            {
                s_logEnv = new LogEnvironment()
                {
                    LogPath = logPath,
                    FilePrefix = filePrefix
                };
            }
        }

        public static void WriteLine(string logMsg)
        {
            lock (s_lock)
            {
                if (s_logEnv == null) return;

                string logPath = s_logEnv.LogPath;
                string filePrefix = s_logEnv.FilePrefix;

                // Creates the folder on first write, including any missing parent folders.
                if (!Directory.Exists(logPath))
                {
                    Directory.CreateDirectory(logPath);
                }

                // The file name is the prefix, the eight-digit local date and .log, so each day
                // starts a new file; true appends.
                using (StreamWriter w = new StreamWriter(logPath + "\\" + filePrefix + DateTime.Now.ToString("yyyyMMdd") + ".log", true))
                {
                    w.Write(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " => " + logMsg + "\r\n");
                    w.Flush();
                    w.Close();
                }
            }
        }
    }
}
