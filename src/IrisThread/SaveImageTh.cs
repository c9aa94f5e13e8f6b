/*
 * Camera image callback that saves frames only while ProMemory.findingEyes is set. Each 8-bit
 * frame is written as a grayscale BMP named by its frame number, and any failure is logged rather
 * than thrown to the caller.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using irisHelper;
using irisRefactor.FrmService;
using MvCamCtrl.NET;

namespace irisRefactor.IrisThread
{
    /// <summary>
    /// 相机图像回调：找眼睛期间把每帧存为灰度BMP
    /// </summary>
    public class SaveImageTh
    {
        private static SaveImageTh _saveImageTh = null;

        private SaveImageTh() { }

        public static SaveImageTh GetInstance()
        {
            if (_saveImageTh == null)
                _saveImageTh = new SaveImageTh();
            return _saveImageTh;
        }

        public void SaveImage(IntPtr pData, ref MyCamera.MV_FRAME_OUT_INFO_EX frameInfo, IntPtr pUser)
        {
            if (!ProMemory.findingEyes)
                return;
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "image");
                Directory.CreateDirectory(dir);
                // Wraps the caller's buffer without copying, with stride equal to width, which
                // means one byte per pixel and no row padding; pData must stay valid until Save
                // has run.
                using (Bitmap bmp = new Bitmap(frameInfo.nWidth, frameInfo.nHeight, frameInfo.nWidth, PixelFormat.Format8bppIndexed, pData))
                {
                    ColorPalette palette = bmp.Palette;
                    // The palette is set to grayscale so index i shows as gray (i,i,i); for
                    // example, byte 128 becomes RGB(128,128,128). Palette returns a copy, which is
                    // why it is assigned back.
                    for (int i = 0; i < 256; i++)
                        palette.Entries[i] = Color.FromArgb(i, i, i);
                    bmp.Palette = palette;
                    // A repeated frame number overwrites the earlier file.
                    bmp.Save(Path.Combine(dir, frameInfo.nFrameNum + ".bmp"), ImageFormat.Bmp);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "保存图像失败：" + ex.Message);
            }
        }
    }
}
