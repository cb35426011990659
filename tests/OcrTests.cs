using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using GlobalParams;
using OCR340Library;
using OCR3_4;
using Xunit;

// One class: the tests share GlobalStatic and ConfigInfo, so they must not run in parallel.
public class OcrTests
{
    // Draws black words on white, then renames the file into dir so it is never read half-written.
    static string Push(string dir, string name, string text)
    {
        string tmp = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tmp");
        using (Bitmap b = new Bitmap(900, 200))
        using (Graphics g = Graphics.FromImage(b))
        using (Font f = new Font("DejaVu Sans", 60, FontStyle.Bold))
        {
            g.Clear(Color.White);
            g.DrawString(text, f, Brushes.Black, 20, 40);
            b.Save(tmp, System.Drawing.Imaging.ImageFormat.Png);
        }
        // dir also lies under the temp folder, so the move stays a rename on one volume.
        File.Move(tmp, Path.Combine(dir, name));
        return Path.Combine(dir, name);
    }

    static void Wait(Func<bool> done)
    {
        // Sixty seconds also covers the program's and tesseract's start-up.
        DateTime end = DateTime.Now.AddSeconds(60);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out");
            // Pumps this thread's messages so a form created on it can run Invokes from the
            // service thread.
            Application.DoEvents();
            Thread.Sleep(100);
        }
    }

    // A new AppData folder with its OCR3_4 data folder.
    static string NewAppData()
    {
        string appData = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(Path.Combine(appData, "OCR3_4"));
        return appData;
    }

    [Fact]
    public void StartLogsAndTurnsPushedImageIntoText()
    {
        string dir = Path.Combine(NewAppData(), "OCR3_4");
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(Form1).Assembly.Location + "\"");
        info.UseShellExecute = false;
        // Points the child's config folder at the parent of dir, which is where this test expects
        // OCR3_4.
        info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.GetDirectoryName(dir);
        using (Process p = Process.Start(info))
        {
            try
            {
                string log = Path.Combine(dir, "OCR3_4.log");
                // The image is pushed only after this text shows up in the log.
                Wait(() => File.Exists(log) && File.ReadAllText(log).Contains("#154"));
                string image = Push(dir, "hello.png", "HELLO 340");
                string txt = Path.Combine(dir, "hello.txt");
                // The image gone and the .txt present means the service recognized it.
                Wait(() => !File.Exists(image) && File.Exists(txt));
                Assert.Contains("HELLO 340", File.ReadAllText(txt));
                // Closed long before its 30 minutes, the program must end.
                ProcessStartInfo search = new ProcessStartInfo("xdotool", "search --name OCR");
                search.UseShellExecute = false;
                search.RedirectStandardOutput = true;
                using (Process x = Process.Start(search))
                {
                    CloseWindow(long.Parse(x.StandardOutput.ReadLine()));
                }
                // Exiting within ten seconds shows that nothing left running keeps the process
                // alive.
                Assert.True(p.WaitForExit(10000));
            }
            finally
            {
                // Killed so a failing test does not leave the program running.
                if (!p.HasExited)
                {
                    p.Kill();
                }
            }
        }
    }

    [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport("libX11.so.6")] static extern long XInternAtom(IntPtr display, string name, bool onlyIfExists);
    [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, long window, bool propagate, long mask, long[] ev);
    [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);

    // Sends the window what a window manager sends when a user closes it: WM_DELETE_WINDOW.
    static void CloseWindow(long window)
    {
        IntPtr display = XOpenDisplay(IntPtr.Zero);
        // Laid out as an XClientMessageEvent with 8-byte fields, as on 64-bit Linux. Index 4 is
        // the window, 5 the message type, 6 the format, 7 the first data word.
        long[] ev = new long[24];
        ev[0] = 33; // ClientMessage
        ev[4] = window;
        ev[5] = XInternAtom(display, "WM_PROTOCOLS", false);
        // Format 32 means the data is read as longs.
        ev[6] = 32;
        ev[7] = XInternAtom(display, "WM_DELETE_WINDOW", false);
        XSendEvent(display, window, false, 0, ev);
        XCloseDisplay(display);
    }

    // Points the program's settings at a new AppData folder and returns its data folder.
    static string UseNewAppData()
    {
        GlobalStatic.AppData = NewAppData();
        // Set directly, without InitalParm, so no exe config is read.
        ConfigInfo.OcrPath = Path.Combine(GlobalStatic.AppData, "OCR3_4");
        return ConfigInfo.OcrPath;
    }

    [Fact]
    public void WindowShowsConfidenceAndCloseStopsService()
    {
        string dir = UseNewAppData();
        Form1 form = new Form1();
        form.Show();
        Push(dir, "a.png", "HELLO 340");
        Control label = form.Controls["lb_demo"];
        Wait(() => label.Text.EndsWith("%"));
        // The label text is parsed as a percent between 50 and 100.
        Assert.InRange(decimal.Parse(label.Text.TrimEnd('%', ' ')), 50, 100);
        form.Close();
        string image = Push(dir, "b.png", "HELLO 340");
        // Three poll intervals. If the service were still running, the image would be gone by
        // then.
        Thread.Sleep(3000);
        Assert.True(File.Exists(image));
    }

    [Fact]
    public void ServiceLogsBadFileKeepsCopiesAndScoresBlankAsZero()
    {
        string dir = UseNewAppData();
        ConfigInfo.IsSave = true;
        List<decimal> got = new List<decimal>();
        HelperOcr340 helper = new HelperOcr340();
        helper.OcrMessage += delegate(decimal dec) { lock (got) got.Add(dec); };
        // Tesseract fails on this file, so it is logged and never reported, but it is still copied
        // and deleted.
        File.WriteAllText(Path.Combine(dir, "bad.png"), "not an image");
        Push(dir, "good.png", "HELLO 340");
        Push(dir, "blank.png", "");
        helper.StartService();
        try
        {
            // Only .png files count, because the .txt outputs stay behind.
            Wait(() => Directory.GetFiles(dir, "*.png").Length == 0);
        }
        finally
        {
            helper.StopService();
            ConfigInfo.IsSave = false;
        }
        Assert.Contains("OCR识别错误 " + Path.Combine(dir, "bad.png"), File.ReadAllText(Path.Combine(dir, "OCR3_4.log")));
        // The handler is called for good.png and blank.png only.
        Assert.Equal(2, got.Count);
        Assert.Contains(0m, got);
        Assert.Contains(got, d => d > 0.5m);
        // All three inputs are copied, the failed one included.
        Assert.Equal(3, Directory.GetFiles(Path.Combine(dir, "Save")).Length);
    }

    [Fact]
    public void SettingsTakeIsSaveFromExeConfigOrKeepIt()
    {
        string dir = NewAppData();
        GlobalStatic.AppData = dir;
        GlobalStatic.AppStartFile = Path.Combine(dir, "on.exe");
        File.WriteAllText(GlobalStatic.AppStartFile, "");
        File.WriteAllText(GlobalStatic.AppStartFile + ".config",
            "<configuration><appSettings><add key=\"IsSave\" value=\"true\" /></appSettings></configuration>");
        ConfigInfo.IsSave = false;
        ConfigInfo.InitalParm();
        Assert.True(ConfigInfo.IsSave);
        Assert.Equal(Path.Combine(dir, "OCR3_4"), ConfigInfo.OcrPath);

        GlobalStatic.AppStartFile = Path.Combine(dir, "none.exe");
        File.WriteAllText(GlobalStatic.AppStartFile, "");
        File.WriteAllText(GlobalStatic.AppStartFile + ".config", "<configuration />");
        // Preset to true so that a reset to the default would show up.
        ConfigInfo.IsSave = true;
        ConfigInfo.InitalParm();
        Assert.True(ConfigInfo.IsSave);
    }
}
