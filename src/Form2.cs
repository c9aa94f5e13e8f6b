/*
 * Portrait (480×800) version of the main window, with its own single instance.
 */
using System.Drawing;

namespace irisRefactor
{
    /// <summary>
    /// 竖屏界面
    /// </summary>
    public class Form2 : Form1
    {
        private static Form2 _form2 = null;

        private Form2() : base(new Size(480, 800)) { }

        /// <summary>
        /// Hides Form1.GetInstance, which still returns a separate landscape Form1.
        /// </summary>
        public static new Form2 GetInstance()
        {
            if (_form2 == null)
                _form2 = new Form2();
            return _form2;
        }
    }
}
