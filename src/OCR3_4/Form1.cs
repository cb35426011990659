using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using OCR340Library;
using System.Threading;

namespace OCR3_4
{
    public class Form1 : Form
    {
        #region 成员变量
        private HelperOcr340 winOCR_helper;
        #endregion

        #region 构造和析构
        public Form1()
        {
            InitializeComponent();

            this.FormClosed += new FormClosedEventHandler(delegate(object sender, FormClosedEventArgs e)
            {
                // The helper is still null if startup failed before it was created.
                if (winOCR_helper != null)
                {
                    this.winOCR_helper.StopService();
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region 事件响应
        private void InitializeComponent()
        {
            this.lb_demo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lb_demo
            // 
            this.lb_demo.AutoSize = true;
            this.lb_demo.Location = new System.Drawing.Point(0, 0);
            this.lb_demo.Name = "lb_demo";
            this.lb_demo.Size = new System.Drawing.Size(41, 12);
            this.lb_demo.TabIndex = 0;
            this.lb_demo.Text = "lb_demo";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.lb_demo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Form1";
            this.ShowInTaskbar = false;
            this.Text = "推送OCR示例1.0";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        
        private void Form1_Load(object sender, EventArgs e)
        {
            try
            {
                // BeginInvoke queues the shrink until after Load returns, so the form is already
                // shown when it becomes 1x1 and almost transparent.
                this.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        this.Size = new Size(1, 1);
                        this.Opacity = 0.01;
                    }
                    catch
                    {
                    }
                }));

                //读取Ocr库 并启动服务
                winOCR_helper = new HelperOcr340();
                this.winOCR_helper.StartService();
                winOCR_helper.OcrMessage += new OcrMessageHand(delegate(decimal dec)
                {
                    // Invoke runs the label update on the UI thread even if OcrMessage is raised
                    // from another thread.
                    this.Invoke(new Action(
                        delegate()
                        {
                            // "p2" scales by 100, so 0.1234 shows as 12.34 %.
                            lb_demo.Text = dec.ToString("p2");
                        }
                    ));

                });

                Thread thread = new Thread(new ThreadStart(
                    delegate()
                    {
                        DateTime pre = DateTime.Now;
                        TimeSpan ts = DateTime.Now - pre;
                        // Checks once a second and closes the form after more than 30 minutes.
                        while (!(ts.TotalMinutes > 30))
                        {
                            Thread.Sleep(1000);
                            ts = DateTime.Now - pre;
                        }

                        this.Invoke(new Action(
                            delegate()
                            {
                                this.Close();
                            }
                        ));
                    }
                    ));
                thread.Priority = ThreadPriority.Highest;
                // Ends with the process when the form is closed sooner.
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception ex)
            {
                // On failure the error is logged, and the form stays open without the close timer.
                LogFile.WriteLog("win OCR启动错误", ex);
            }
            
        }
        #endregion


        #region 界面组件
        private System.ComponentModel.IContainer components;
        
        #endregion

        private Label lb_demo;


    }
}
