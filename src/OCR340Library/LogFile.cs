using System;
using System.IO;
using GlobalParams;

namespace OCR340Library
{
    public static class LogFile
    {
        // UI 线程与服务线程都会写日志
        private static readonly object locker = new object();

        public static void WriteLog(string message)
        {
            lock (locker)
            {
                string dir = Path.Combine(GlobalStatic.AppData, "OCR3_4");
                // Creating the folder on each write lets logging work before StartService has
                // created it.
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "OCR3_4.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
        }

        public static void WriteLog(string title, Exception ex)
        {
            // ex.ToString() includes the stack trace and any inner exceptions.
            WriteLog(title + " " + ex.ToString());
        }
    }
}
