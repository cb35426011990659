/*
 * Starts the Windows Forms application. It first kills every other running process with the same
 * base name, then stores the executable path and roaming application data folder in shared
 * globals, loads settings and runs the main form. Any exception escaping this sequence is logged,
 * not rethrown.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using OCR340Library;
using GlobalParams;
using OCR3_4;

namespace Startup
{
    static class Launcher
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                Process process = Process.GetCurrentProcess();
                #region *** 砍死無正常關閉的舊版進程 ***
                // Runs before settings are read, so an earlier copy that is still running is gone
                // before this one loads its configuration.
                RecallProcess(process);
                #endregion
                GlobalStatic.AppStartFile = Application.ExecutablePath;
                GlobalStatic.AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                ConfigInfo.IsSave = false;
                //===== 讀取設定檔 =====
                ConfigInfo.InitalParm();

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Form1 fm = new Form1();
                LogFile.WriteLog(HiddenStrings.ResourceStrings.GetString(154));
                Application.Run(fm);
                
            }
            catch (Exception exc)
            {
                LogFile.WriteLog("Main",exc);
            }
        }

        /// <summary>
        /// 砍死無正常關閉的舊版進程
        /// </summary>
        /// <param name="o"></param>
        static void RecallProcess(object o)
        {
            // Names are lowercased, then a trailing .exe and then .vshost are removed, so
            // "App.vshost" becomes "app" and matches a process named "app".
            string name = ((Process)o).ProcessName.ToLower();
            if (name.EndsWith(".exe"))
            {
                name = name.Substring(0, name.Length - 4);
            }
            if (name.EndsWith(".vshost"))
            {
                name = name.Substring(0, name.Length - 7);
            }
            Process[] processes = Process.GetProcesses();
            for (int i = 0; i < processes.Length; i++)
            {
                Process p = processes[i];
                if (p.StartInfo != null)
                {
                    string pname = p.ProcessName.ToLower();
                    if (pname.EndsWith(".exe"))
                    {
                        pname = pname.Substring(0, pname.Length - 4);
                    }
                    if (pname.EndsWith(".vshost"))
                    {
                        pname = pname.Substring(0, pname.Length - 7);
                    }
                    // The Id check spares the current process. A failed Kill is ignored so the
                    // scan continues.
                    if (pname == name && p.Id != ((Process)o).Id)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch
                        {

                        }
                    }
                }
                // Every process object returned by GetProcesses is disposed, whether it matched or
                // not.
                p.Dispose();
            }
        }
    }
}
