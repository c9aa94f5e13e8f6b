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
        public Panel panel1 = new Panel();
        public Label label6 = new Label();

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

            Controls.Add(picLive);
            Controls.Add(panel1);
            //在界面线程创建提示面板的句柄，后台线程显示它时才会绘制
            Load += delegate { IntPtr handle = panel1.Handle; handle = label6.Handle; };
            FormClosing += delegate { ProMemory.cameraController.CloseCamera(); };
        }

        /// <summary>
        /// 回到等待识别的状态
        /// </summary>
        public void ReInitialize()
        {
            picLive.Visible = true;
        }

        /// <summary>
        /// 更新数据库时休眠
        /// </summary>
        public void ReInitializeToSleep()
        {
            ProMemory.findingEyes = false;
            picLive.Visible = false;
        }
    }
}
