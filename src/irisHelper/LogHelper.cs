/*
 * Appends one line per call to log/<yyyyMMdd>.log beside the executable, stamped to the
 * millisecond and tagged with the given type. The lock keeps concurrent calls in this process from
 * interleaving.
 */
using System;
using System.IO;

namespace irisHelper
{
    /// <summary>
    /// 日志：程序目录下log文件夹，每天一个文件
    /// </summary>
    public static class LogHelper
    {
        private static readonly object locker = new object();

        public static void WriteLog(Type t, string msg)
        {
            lock (locker)
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + t + "] " + msg + Environment.NewLine);
            }
        }
    }
}
