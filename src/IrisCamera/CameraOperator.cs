/*
 * Wraps one MyCamera instance. Every method forwards to the SDK call of the same purpose and
 * returns its status code unchanged, MyCamera.MV_OK (0) on success, so callers must check each
 * result themselves.
 */
using System;
using MvCamCtrl.NET;

namespace irisRefactor.IrisCamera
{
    /// <summary>
    /// 相机SDK的封装，返回SDK的错误码
    /// </summary>
    public class CameraOperator
    {
        /// <summary>
        /// Each operator owns its own camera object; the static EnumDevices uses no instance.
        /// </summary>
        private MyCamera m_pCamera = new MyCamera();

        /// <summary>
        /// Fills the caller's list in place through ref.
        /// </summary>
        public static int EnumDevices(uint nLayerType, ref MyCamera.MV_CC_DEVICE_INFO_LIST stDeviceList)
        {
            return MyCamera.EnumDevices(nLayerType, ref stDeviceList);
        }

        public int Open(ref MyCamera.MV_CC_DEVICE_INFO stDeviceInfo)
        {
            return m_pCamera.Open(ref stDeviceInfo);
        }

        public int SetEnumValue(string strKey, uint nValue)
        {
            return m_pCamera.SetEnumValue(strKey, nValue);
        }

        /// <summary>
        /// pUser is handed back to the callback as its last argument on each call.
        /// </summary>
        public int RegisterImageCallBack(MyCamera.cbOutputdelegate callback, IntPtr pUser)
        {
            return m_pCamera.RegisterImageCallBack(callback, pUser);
        }

        public int RegisterExceptionCallBack(MyCamera.cbExceptiondelegate callback, IntPtr pUser)
        {
            return m_pCamera.RegisterExceptionCallBack(callback, pUser);
        }

        public int StartGrabbing()
        {
            return m_pCamera.StartGrabbing();
        }

        public int StopGrabbing()
        {
            return m_pCamera.StopGrabbing();
        }

        public int Display(IntPtr hWnd)
        {
            return m_pCamera.Display(hWnd);
        }

        public int Close()
        {
            return m_pCamera.Close();
        }
    }
}
