/*
 * Appends one line to log.txt beside the executable: local time to the second, a space, then the
 * message, creating the file when absent.
 */
using System;
using System.IO;

namespace AutoUpdate
{
    /// <summary>
    /// 把错误写到程序旁边的 log.txt
    /// </summary>
    public static class LogHelper
    {
        public static void WriteLog(string msg)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");
            File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
        }
    }
}
