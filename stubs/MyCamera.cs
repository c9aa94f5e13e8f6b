// 替身：USB相机SDK（本机没有相机）。
// 工作目录下的camera文件夹里有图片时，视为插着一台相机；取流时把这张图片转成8位灰度，
// 每秒数次交给图像回调，帧号递增，并显示在Display给出的控件里。取流中删掉该文件夹：调用异常回调（设备断开）。
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace MvCamCtrl.NET
{
    public class MyCamera
    {
        public const int MV_OK = 0;
        public const int MV_E_NODEVICE = -1;
        public const uint MV_USB_DEVICE = 4;
        public const uint MV_EXCEPTION_DEV_DISCONNECT = 0x8001;

        [StructLayout(LayoutKind.Sequential)]
        public struct MV_CC_DEVICE_INFO
        {
            public uint nTLayerType;
        }

        public struct MV_CC_DEVICE_INFO_LIST
        {
            public uint nDeviceNum;
            public IntPtr[] pDeviceInfo;
        }

        public struct MV_FRAME_OUT_INFO_EX
        {
            public int nWidth;
            public int nHeight;
            public int nFrameNum;
            public int nFrameLen;
        }

        public delegate void cbOutputdelegate(IntPtr pData, ref MV_FRAME_OUT_INFO_EX pFrameInfo, IntPtr pUser);
        public delegate void cbExceptiondelegate(uint nMsgType, IntPtr pUser);

        private static string CameraDir
        {
            get { return Path.Combine(Environment.CurrentDirectory, "camera"); }
        }

        private bool opened;
        private volatile bool grabbing;
        private volatile Thread grabThread;
        private int frameNum;
        private IntPtr hWnd = IntPtr.Zero;
        private cbOutputdelegate imageCallback;
        private cbExceptiondelegate exceptionCallback;
        private IntPtr imageUser, exceptionUser;

        private static string FindPicture()
        {
            if (!Directory.Exists(CameraDir))
                return null;
            foreach (string f in Directory.GetFiles(CameraDir))
            {
                string ext = Path.GetExtension(f).ToLower();
                if (ext == ".bmp" || ext == ".png" || ext == ".jpg" || ext == ".jpeg")
                    return f;
            }
            return null;
        }

        /// <summary>
        /// In this stub at most one device is reported, only for the USB layer and only while the
        /// camera folder holds a picture; the real SDK lists the cameras actually attached.
        /// </summary>
        public static int EnumDevices(uint nTLayerType, ref MV_CC_DEVICE_INFO_LIST stDevList)
        {
            stDevList.nDeviceNum = 0;
            stDevList.pDeviceInfo = new IntPtr[1];
            if (nTLayerType == MV_USB_DEVICE && FindPicture() != null)
            {
                MV_CC_DEVICE_INFO info = new MV_CC_DEVICE_INFO();
                info.nTLayerType = MV_USB_DEVICE;
                stDevList.pDeviceInfo[0] = Marshal.AllocHGlobal(Marshal.SizeOf(info));
                Marshal.StructureToPtr(info, stDevList.pDeviceInfo[0], false);
                stDevList.nDeviceNum = 1;
            }
            return MV_OK;
        }

        public int Open(ref MV_CC_DEVICE_INFO stDevInfo)
        {
            opened = stDevInfo.nTLayerType == MV_USB_DEVICE && FindPicture() != null;
            return opened ? MV_OK : MV_E_NODEVICE;
        }

        public int SetEnumValue(string strKey, uint nValue)
        {
            return opened ? MV_OK : MV_E_NODEVICE;
        }

        public int RegisterImageCallBack(cbOutputdelegate cbOutput, IntPtr pUser)
        {
            imageCallback = cbOutput;
            imageUser = pUser;
            return opened ? MV_OK : MV_E_NODEVICE;
        }

        public int RegisterExceptionCallBack(cbExceptiondelegate cbException, IntPtr pUser)
        {
            exceptionCallback = cbException;
            exceptionUser = pUser;
            return opened ? MV_OK : MV_E_NODEVICE;
        }

        public int StartGrabbing()
        {
            if (!opened || grabbing)
                return MV_E_NODEVICE;
            grabbing = true;
            grabThread = new Thread(GrabLoop);
            grabThread.IsBackground = true;
            grabThread.Start();
            return MV_OK;
        }

        public int StopGrabbing()
        {
            if (!grabbing)
                return MV_E_NODEVICE;
            grabbing = false;
            return MV_OK;
        }

        /// <summary>
        /// Here the handle is only stored, and frames appear only if it belongs to a PictureBox, by
        /// setting its Image; the real SDK draws into the window handle itself.
        /// </summary>
        public int Display(IntPtr hWnd)
        {
            this.hWnd = hWnd;
            return opened ? MV_OK : MV_E_NODEVICE;
        }

        public int Close()
        {
            grabbing = false;
            opened = false;
            return MV_OK;
        }

        /// <summary>
        /// In this stub every frame is the same picture, converted once to grayscale and passed
        /// about every 200 ms with a rising frame number; a real camera delivers newly captured
        /// images.
        /// </summary>
        private void GrabLoop()
        {
            byte[] pixels;
            int width, height;
            //图片转为8位灰度
            using (Bitmap src = new Bitmap(FindPicture()))
            {
                width = src.Width & ~3;
                height = src.Height;
                pixels = new byte[width * height];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        Color c = src.GetPixel(x, y);
                        pixels[y * width + x] = (byte)((c.R * 299 + c.G * 587 + c.B * 114) / 1000);
                    }
            }
            Bitmap frame = new Bitmap(width, height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    frame.SetPixel(x, y, Color.FromArgb(pixels[y * width + x], pixels[y * width + x], pixels[y * width + x]));

            IntPtr pData = Marshal.AllocHGlobal(pixels.Length);
            Marshal.Copy(pixels, 0, pData, pixels.Length);
            while (grabbing && grabThread == Thread.CurrentThread)
            {
                if (FindPicture() == null)
                {
                    grabbing = false;
                    opened = false;
                    if (exceptionCallback != null)
                        exceptionCallback(MV_EXCEPTION_DEV_DISCONNECT, exceptionUser);
                    break;
                }
                MV_FRAME_OUT_INFO_EX info = new MV_FRAME_OUT_INFO_EX();
                info.nWidth = width;
                info.nHeight = height;
                info.nFrameNum = ++frameNum;
                info.nFrameLen = pixels.Length;
                if (imageCallback != null)
                    imageCallback(pData, ref info, imageUser);

                PictureBox view = Control.FromHandle(hWnd) as PictureBox;
                if (view != null)
                    view.BeginInvoke(new MethodInvoker(delegate
                    {
                        if (grabbing)
                            view.Image = frame;
                    }));
                Thread.Sleep(200);
            }
            Marshal.FreeHGlobal(pData);
        }
    }
}
