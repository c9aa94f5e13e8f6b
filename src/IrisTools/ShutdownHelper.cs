/*
 * Restarts the application through Application.Restart, which ends this process and starts a new
 * one.
 */
using System.Windows.Forms;

namespace irisRefactor.IrisTools
{
    public static class ShutdownHelper
    {
        /// <summary>
        /// 重启程序
        /// </summary>
        public static void Restart()
        {
            Application.Restart();
        }
    }
}
