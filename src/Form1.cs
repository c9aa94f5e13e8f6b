/*
 * Builds the main window at 800×480: a live picture box filling the form and a hidden 80-pixel
 * prompt panel docked at the bottom with a centred label. GetInstance keeps one window per
 * process, and Form2 reuses the protected constructor with another size. The panel and label
 * subclasses, ReInitialize and ReInitializeToSleep hand their changes to the UI thread, so code on
 * other threads can change the display directly. Closing the window closes the camera through
 * ProMemory.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using irisRefactor.FrmService;

namespace irisRefactor
{
    /// <summary>
    /// 横屏界面：实时画面与提示信息
    /// </summary>
    public class Form1 : Form
    {
        private static Form1 _form1 = null;

        public PictureBox picLive = new PictureBox();
        /// <summary>
        /// Typed as UiPanel and UiLabel so that Visible, Refresh, Text and ForeColor can be set
        /// from any thread and still run on the UI thread.
        /// </summary>
        public Panel panel1 = new UiPanel();
        public Label label6 = new UiLabel();

        public static Form1 GetInstance()
        {
            if (_form1 == null)
                _form1 = new Form1(new Size(800, 480));
            return _form1;
        }

        protected Form1(Size size)
        {
            Text = "irisRefactor";
            ClientSize = size;
            BackColor = Color.Black;

            picLive.Dock = DockStyle.Fill;
            picLive.SizeMode = PictureBoxSizeMode.Zoom;

            label6.Dock = DockStyle.Fill;
            label6.TextAlign = ContentAlignment.MiddleCenter;
            label6.Font = new Font(Font.FontFamily, 20);
            panel1.Dock = DockStyle.Bottom;
            panel1.Height = 80;
            panel1.BackColor = Color.FromArgb(40, 40, 40);
            panel1.Visible = false;
            panel1.Controls.Add(label6);

            // picLive is added first and panel1 last. Windows Forms docks from the back of the
            // control list, so the panel takes its 80 pixels at the bottom before the picture
            // fills what is left, and the picture does not lie under the panel.
            Controls.Add(picLive);
            Controls.Add(panel1);
            //在界面线程创建提示面板的句柄，后台线程的改动才会转到界面线程
            Load += delegate { IntPtr handle = panel1.Handle; handle = label6.Handle; };
            FormClosing += delegate { ProMemory.cameraController.CloseCamera(); };
        }

        /// <summary>
        /// 回到等待识别的状态
        /// </summary>
        public void ReInitialize()
        {
            // From another thread the method calls itself again through Invoke, which blocks until
            // the UI thread has run it, then returns so the body runs only once.
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)ReInitialize);
                return;
            }
            picLive.Visible = true;
        }

        /// <summary>
        /// 更新数据库时休眠
        /// </summary>
        public void ReInitializeToSleep()
        {
            if (InvokeRequired)
            {
                Invoke((MethodInvoker)ReInitializeToSleep);
                return;
            }
            // Cleared before the picture is hidden so SaveImageTh stops writing frames while the
            // window sleeps.
            ProMemory.findingEyes = false;
            picLive.Visible = false;
        }

        /// <summary>
        /// 提示面板：后台线程的显示、隐藏与刷新在界面线程执行
        /// </summary>
        private class UiPanel : Panel
        {
            protected override void SetVisibleCore(bool value)
            {
                if (InvokeRequired)
                    Invoke((MethodInvoker)delegate { SetVisibleCore(value); });
                else
                    base.SetVisibleCore(value);
            }

            public override void Refresh()
            {
                if (InvokeRequired)
                    Invoke((MethodInvoker)Refresh);
                else
                    base.Refresh();
            }
        }

        /// <summary>
        /// 提示文字：后台线程改文字与颜色在界面线程执行
        /// </summary>
        private class UiLabel : Label
        {
            /// <summary>
            /// The getters here are not marshalled. The setters call their own property again on
            /// the UI thread, where InvokeRequired is false, so the base setter runs.
            /// </summary>
            public override string Text
            {
                get { return base.Text; }
                set
                {
                    if (InvokeRequired)
                        Invoke((MethodInvoker)delegate { Text = value; });
                    else
                        base.Text = value;
                }
            }

            public override Color ForeColor
            {
                get { return base.ForeColor; }
                set
                {
                    if (InvokeRequired)
                        Invoke((MethodInvoker)delegate { ForeColor = value; });
                    else
                        base.ForeColor = value;
                }
            }
        }
    }
}
