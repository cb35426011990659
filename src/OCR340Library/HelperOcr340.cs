using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using GlobalParams;

namespace OCR340Library
{
    public delegate void OcrMessageHand(decimal dec);

    public class HelperOcr340
    {
        #region 成员变量
        /// <summary>
        /// Volatile so the worker sees StopService's write. Stopping takes effect only after the
        /// current pass and its sleep.
        /// </summary>
        private volatile bool isRun;
        private static readonly string[] exts = { ".png", ".jpg", ".jpeg", ".bmp", ".tif", ".tiff" };
        public event OcrMessageHand OcrMessage;
        #endregion

        #region 服务
        public void StartService()
        {
            string save = Path.Combine(ConfigInfo.OcrPath, "Save");
            // GetFiles lists only top-level files, so copies kept in Save are never picked up
            // again.
            Directory.CreateDirectory(save);
            isRun = true;
            Thread thread = new Thread(new ThreadStart(
                delegate()
                {
                    while (isRun)
                    {
                        // A snapshot: files added during a pass wait for the next pass.
                        foreach (string file in Directory.GetFiles(ConfigInfo.OcrPath))
                        {
                            // Case-insensitive. It also skips the .txt and .tsv files tesseract
                            // writes into the same folder.
                            if (Array.IndexOf(exts, Path.GetExtension(file).ToLower()) < 0)
                            {
                                continue;
                            }
                            try
                            {
                                try
                                {
                                    decimal dec = Recognize(file);
                                    // Copied to a local so an unsubscribe between the null check
                                    // and the call cannot leave it null.
                                    OcrMessageHand hand = OcrMessage;
                                    if (hand != null)
                                    {
                                        hand(dec);
                                    }
                                }
                                finally
                                {
                                    // 成功或失败, 图片都移出目录
                                    if (ConfigInfo.IsSave)
                                    {
                                        // Overwrites, so a later image with the same name replaces
                                        // the earlier copy.
                                        File.Copy(file, Path.Combine(save, Path.GetFileName(file)), true);
                                    }
                                    // If the copy or delete throws, the outer catch logs it and
                                    // the file stays for the next pass.
                                    File.Delete(file);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Caught per file so one bad image does not end the loop.
                                LogFile.WriteLog("OCR识别错误 " + file, ex);
                            }
                        }
                        Thread.Sleep(1000);
                    }
                }
                ));
            // A background thread does not keep the process alive after the window closes.
            thread.IsBackground = true;
            thread.Start();
        }

        // 只设标志, 不等待线程: 线程可能正在 Form1 的 Invoke 中
        public void StopService()
        {
            isRun = false;
        }
        #endregion

        #region 识别
        /// <summary>
        /// 用 tesseract 识别, 文字写入同名 .txt, 返回平均置信度 (0-1)
        /// </summary>
        private static decimal Recognize(string file)
        {
            string outBase = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file));
            // tesseract appends each config's extension to outBase: dir/a.png gives dir/a.txt and
            // dir/a.tsv.
            ProcessStartInfo info = new ProcessStartInfo("tesseract", "\"" + file + "\" \"" + outBase + "\" txt tsv");
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            info.CreateNoWindow = true;
            using (Process p = Process.Start(info))
            {
                // Stderr is read to the end before WaitForExit, so a full pipe cannot block both
                // processes.
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new Exception(err);
                }
            }
            string[] lines = File.ReadAllLines(outBase + ".tsv");
            File.Delete(outBase + ".tsv");
            string[] head = lines[0].Split('\t');
            // Columns are found by header name, not by position.
            int confIndex = Array.IndexOf(head, "conf");
            int textIndex = Array.IndexOf(head, "text");
            decimal sum = 0;
            int count = 0;
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cols = lines[i].Split('\t');
                // Rows whose text column is missing or blank carry no word and are skipped.
                if (cols.Length <= textIndex || cols[textIndex].Trim() == "")
                {
                    continue;
                }
                // InvariantCulture parses the decimal point the same under any system locale.
                // Negative conf values are left out below.
                decimal conf = decimal.Parse(cols[confIndex], CultureInfo.InvariantCulture);
                if (conf >= 0)
                {
                    sum += conf;
                    count++;
                }
            }
            // Confidences 90 and 80 give 170 / 2 / 100 = 0.85. With no scored word, such as for a
            // blank image, the result is 0.
            return count == 0 ? 0 : sum / count / 100;
        }
        #endregion
    }
}
