/*
 * Drives a USB camera through the MvCamCtrl.NET SDK as one process-wide instance. A timer tick
 * lists the devices, closes the local database connection, sets the status lamps and opens the
 * first device. That device gets an image callback that hands frames to SaveImageTh, and an
 * exception callback that restarts the machine. After connecting, ContinuousShot_TriggerOff resets
 * the active form and calls Grabbing, which restarts streaming under a lock and binds the display
 * to the form's picLive. ContinuousShot_TriggerOn instead stops streaming and polls the IO sensor
 * until it reads 1, coordinating with other threads through ProMemory flags such as m_bGrabbing,
 * isWait, isSyning and jobRuning.
 */
using MvCamCtrl.NET;
using irisRefactor.IrisThread;
using System;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using irisRefactor.IrisTools;
using irisHelper;
using irisRefactor.FrmService;
using irisDataBase;

namespace irisRefactor.IrisCamera
{
    /// <summary>
    /// The private constructor and GetInstance make every caller share one object, and with it one
    /// CameraOperator and one device handle.
    /// </summary>
    public class CameraController
    {
        private CameraController() { }

        /// <summary>
        /// Every open, stream, display and close call goes through this single wrapper around the
        /// SDK handle.
        /// </summary>
        private CameraOperator m_pOperator = new CameraOperator();

        private static CameraController _cameraController = null;

        /// <summary>
        /// Creates the shared instance on the first call; later calls return that same object.
        /// </summary>
        public static CameraController GetInstance()
        {
            if (_cameraController == null)

                _cameraController = new CameraController();

            return _cameraController;        
        } 

        /// <summary>
        /// 系统初始化完成后的工作(回调函数)-相机的连接
        /// </summary>
        public void timerCamera_Tick(object sender, EventArgs myEventArgs)
        {
            LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "CameraTickBegin");
            UInt32 nResult = 0;

            // DeviceListAcq returns 0 both when enumeration fails and when no USB camera is
            // present. Both cases show the same message, and the timer is not stopped, so the next
            // tick tries again.
            nResult = DeviceListAcq();
            if (nResult == 0)
            {
                if (ProMemory.appConfig.Language == 1)
                    System.Windows.Forms.MessageBox.Show("没有检测到相机！", "提示");
                else
                    System.Windows.Forms.MessageBox.Show("No Device!", "提示");
            }
            else
            {
                //在连接相机前确保去断开数据库
                if (DatabaseLocal.mySqlConnect.State != ConnectionState.Closed)
                {
                    DatabaseLocal.CloseDB();
                }
                //If there is device then connect it
                if (nResult != 0)
                {
                    // The timer is stopped before connecting so later ticks do not start another
                    // connection while this one runs. ConnectCamera restarts it when opening or
                    // registering the image callback fails.
                    ProMemory.timerCamera.Stop();

                    // While the camera connects only the yellow lamp is lit; green and red are
                    // switched off first.
                    ProMemory.IoControllService.GreenOff();
                    ProMemory.IoControllService.RedOff();
                    ProMemory.IoControllService.YellowOn();
                    
                    ConnectCamera();
                }
            }
        }

        /// <summary>
        /// 获取设备列表-相机连接1
        /// </summary>
        private UInt32 DeviceListAcq()
        {
            // Fills the shared ProMemory.m_pDeviceList with USB devices only. A return other than
            // MV_OK is logged and mapped to 0, so callers treat it like an empty list.
            int nRet = CameraOperator.EnumDevices(MyCamera.MV_USB_DEVICE, ref ProMemory.m_pDeviceList);

            if (MyCamera.MV_OK != nRet)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "DeviceListAcq ：enum failed");
                return 0;
            }
            else
                return ProMemory.m_pDeviceList.nDeviceNum;
        }

        ///连接相机2
        private void ConnectCamera()
        {
            try
            {
                // Guards the pDeviceInfo[0] access below, returning before any device is touched
                // when the list is empty.
                if (ProMemory.m_pDeviceList.nDeviceNum == 0)
                {
                    if (ProMemory.appConfig.Language == 1)
                        System.Windows.Forms.MessageBox.Show("无设备!", "提示");
                    else
                        System.Windows.Forms.MessageBox.Show("No Device!", "Meaasge");
                    return;
                }
                int nRet = -1;

                // Always uses the first device found. The list entry is an unmanaged pointer,
                // copied here into a managed MV_CC_DEVICE_INFO struct.
                MyCamera.MV_CC_DEVICE_INFO device =
                             (MyCamera.MV_CC_DEVICE_INFO)Marshal.PtrToStructure(ProMemory.m_pDeviceList.pDeviceInfo[0], typeof(MyCamera.MV_CC_DEVICE_INFO));


                nRet = m_pOperator.Open(ref device);
                if (nRet != MyCamera.MV_OK)
                {
                    if (ProMemory.appConfig.Language == 1)
                        System.Windows.Forms.MessageBox.Show("相机打开失败!", "提示");
                    else
                        System.Windows.Forms.MessageBox.Show("No Device!", "Message");
                    //打开失败，由定时器重连
                    ProMemory.timerCamera.Start();
                    return;
                }

                // Both enum nodes are written after the device opens and before the image callback
                // is registered and grabbing starts. Their return codes are not checked.
                m_pOperator.SetEnumValue("AcquisitionMode", 2);
                m_pOperator.SetEnumValue("TriggerMode", 0);

                // The delegate is stored in ProMemory so it stays referenced while native code
                // holds its function pointer. A delegate held only in a local could be
                // garbage-collected while the SDK still calls it.
                ProMemory.ImageCallback = new MyCamera.cbOutputdelegate(SaveImageTh.GetInstance().SaveImage);
                nRet = m_pOperator.RegisterImageCallBack(ProMemory.ImageCallback, IntPtr.Zero);
                if (nRet != MyCamera.MV_OK)
                {
                    if(ProMemory.appConfig.Language == 1)
                        System.Windows.Forms.MessageBox.Show("注册回调失败!", "提示");
                    else
                        System.Windows.Forms.MessageBox.Show("regist failed", "message");
                    //没有图像回调不取流，关闭相机由定时器重连
                    m_pOperator.Close();
                    ProMemory.timerCamera.Start();
                    return;
                }
                // Stored in ProMemory for the same lifetime reason. nRet from this registration is
                // not checked, so the connection continues whatever it returns.
                ProMemory.CallBackFunc = new MyCamera.cbExceptiondelegate(getException);
                nRet = m_pOperator.RegisterExceptionCallBack(ProMemory.CallBackFunc, IntPtr.Zero);
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "CAMERA,START");

                // Streaming starts right away in free-run mode instead of waiting for the sensor.
                ContinuousShot_TriggerOff();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "connect camera failed：" + ex.Message);
                System.Windows.Forms.MessageBox.Show("ConnectCamera:" + ex.Message);
            }
        }

        /// <summary>
        /// Any SDK exception message, whatever its nMsgType, leads to a machine restart through
        /// ShutdownHelper.Restart; only the message type is logged.
        /// </summary>
        private void getException(uint nMsgType, IntPtr pUser)
        {
            LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "Exception callback：" + nMsgType);
            try
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "restart");
                ShutdownHelper.Restart();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "camera save failed");
            }
        }

        

        /// <summary>
        /// 外触发采集3
        /// </summary>
        public void ContinuousShot_TriggerOn()
        {
            try
            {
                // isWait stays true until the sensor fires. The socket sync paths read it to
                // choose between returning to this waiting mode and free-run grabbing. Clearing
                // jobRuning lets a sync that is spinning on it go ahead.
                ProMemory.isWait = true;
                ProMemory.jobRuning = false;
                // stopGrabbing clears the picture through the form's Invoke, so this thread waits
                // until the UI thread has run that delegate.
                stopGrabbing();
                GC.Collect();
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "触发待机线程：" + Thread.CurrentThread.Name);
                // Polls getSensorVal with no pause. The loop ends only when the sensor reads 1 or
                // another thread sets ProMemory.isWait to false, and the calling thread is held
                // for the whole wait.
                while (ProMemory.isWait)
                {
                    if (ProMemory.IoControllService.getSensorVal() == 1)
                    {
                        LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "外触发到来");

                        ProMemory.IoControllService.YellowOn();
                        // isWait is cleared before Grabbing, so the loop exits after this pass.
                        ProMemory.isWait = false;
                        Grabbing();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "外触发采集错误 ：" + ex);
                System.Windows.Forms.MessageBox.Show("ContinuousShot_TriggerOn:" + ex.Message);
            }
        }

        public void ContinuousShot_TriggerOff()
        {
            try
            {
                
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "外触发到来当前线程：" + Thread.CurrentThread.Name);
                // formType "1" or "2" picks the form to reset; any other value skips the reset but
                // still turns the lamp on and grabs.
                if (ProMemory.formType == "1")
                    Form1.GetInstance().ReInitialize();
                else if (ProMemory.formType == "2")
                    Form2.GetInstance().ReInitialize();
                ProMemory.IoControllService.YellowOn();
                Grabbing();

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "普通采集错误 ：" + ex);
            }
        }

        public void CloseCamera()
        {
            try
            {
                // m_bGrabbing is cleared only when Close does not throw.
                m_pOperator.Close();
                ProMemory.m_bGrabbing = false;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "断开相机错误：" + ex);
                System.Windows.Forms.MessageBox.Show("CloseCamera:" + ex.Message);
            }
        }

        /// <summary>
        /// 普通采集
        /// </summary>
        public void Grabbing()
        {
            // While a database sync runs, grabbing is skipped entirely. The sync code calls
            // ContinuousShot_TriggerOff or TriggerOn again after it clears isSyning.
            if (ProMemory.isSyning)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据更新过程中");

                return;
            }
            

            try
            {
                /* 为了实现开始取流是停止动作需要一次 和 用户按钮获取取流状态的原子性，在这两个操作过程中需要
                 * 加锁
                 */
                string  strMsg = "";
                // Locks on the single instance, so Grabbing calls from the sensor thread and from
                // sync threads take their turns here.
                lock (this)
                {
                    int nRet;

                    //如果在取流,则停止取流
                    if (ProMemory.m_bGrabbing)
                    {
                        // If stopping fails, m_bGrabbing stays true and StartGrabbing is still
                        // attempted.
                        nRet = m_pOperator.StopGrabbing();
                        if (nRet != MyCamera.MV_OK)
                            strMsg += "停止取流失败;";

                        else
                        {
                            strMsg += "停止取流成功;";

                            ProMemory.m_bGrabbing = false;
                        }
                    }

                    //开始取流
                    nRet = m_pOperator.StartGrabbing();
                    if (nRet != MyCamera.MV_OK)
                        strMsg += "开始取流失败;";

                    else
                    {
                        strMsg += "开始取流成功;";

                        ProMemory.m_bGrabbing = true;

                        // The one-second pause runs inside the lock, so a second caller waits at
                        // least that long before it can restart the stream.
                        Thread.Sleep(1000);
                        
                    }

                }
                // Display is bound outside the lock to the window handle of the active form's
                // picLive. With any other formType no display call is made.
                int nResult = 0;
                //显示图像
                if(ProMemory.formType == "1")
                    nResult = m_pOperator.Display(Form1.GetInstance().picLive.Handle);
                else if (ProMemory.formType == "2")
                    nResult = m_pOperator.Display(Form2.GetInstance().picLive.Handle);

                if (nResult != MyCamera.MV_OK)
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "DISPLAY：FAIEL");
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, strMsg);
                // findingEyes is set even when StartGrabbing failed, because that result only
                // changes strMsg.
                ProMemory.findingEyes = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "StartGrabbingError" + ex.Message);
            }
        }

        private void stopGrabbing()
        {
            // The StopGrabbing result is ignored; m_bGrabbing is cleared in every case.
            int nRet = m_pOperator.StopGrabbing();

            //在界面线程清空画面
            if (ProMemory.formType == "1")
                Form1.GetInstance().Invoke((System.Windows.Forms.MethodInvoker)delegate { Form1.GetInstance().picLive.Image = null; });
            else if (ProMemory.formType == "2")
                Form2.GetInstance().Invoke((System.Windows.Forms.MethodInvoker)delegate { Form2.GetInstance().picLive.Image = null; });
            ProMemory.m_bGrabbing = false;
        }
    }
}
