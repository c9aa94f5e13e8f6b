/*
 * Holds the process-wide state as static fields: settings read at startup, camera SDK objects and
 * callbacks, the shared services, and flags that several threads test. Program.Start fills most
 * fields before the form runs. The flags are volatile so a write on one thread is seen by reads on
 * the others. DbConfig turns settings into a MySQL connection string, and CodeListManager holds
 * the map from person to iris code.
 */
using System.Collections.Generic;
using MvCamCtrl.NET;
using irisDataBase;
using irisIoControll;
using irisRefactor.IrisCamera;

namespace irisRefactor.FrmService
{
    /// <summary>
    /// 程序的共享内存
    /// </summary>
    public static class ProMemory
    {
        public static AppConfig appConfig;
        public static MyCamera.MV_CC_DEVICE_INFO_LIST m_pDeviceList;
        public static System.Windows.Forms.Timer timerCamera;
        public static IoControllService IoControllService;
        public static MyCamera.cbOutputdelegate ImageCallback;
        public static MyCamera.cbExceptiondelegate CallBackFunc;

        public static volatile bool isWait = false;      //等待外触发
        public static volatile bool jobRuning = false;   //识别进行中
        public static volatile bool m_bGrabbing = false; //正在取流
        public static volatile bool isSyning = false;    //数据库同步中
        /// <summary>
        /// Read by SaveImageTh on every frame and cleared by Form1.ReInitializeToSleep.
        /// </summary>
        public static volatile bool findingEyes = false; //保存图像找眼睛

        public static string formType;
        public static string hostIp;

        public static CameraController cameraController;
        public static IrisDataService irisDataService;
        public static IrisSynchDataService irisSynchDataService;
        public static ProConfig proConfig;
    }

    /// <summary>
    /// App.config中的配置
    /// </summary>
    public class AppConfig
    {
        public int Language;
        public DbConfig DbLocalConfig;
        public DbConfig DbServerConfig;
    }

    /// <summary>
    /// 数据库配置，服务器的还有后台地址与监听端口
    /// </summary>
    public class DbConfig
    {
        public string ServerIp;
        public string DbName;
        public string User;
        public string Password;
        public string ServerAppPort;
        public string ListenPort;

        public string ConnectionString
        {
            get { return "Server=" + ServerIp + ";Database=" + DbName + ";User ID=" + User + ";Password=" + Password + ";Connection Timeout=5"; }
        }
    }

    /// <summary>
    /// 程序配置：识别比对用的虹膜码列表
    /// </summary>
    public class ProConfig
    {
        public CodeListManager CodeListMgr = new CodeListManager();
    }

    public class CodeListManager
    {
        //人员编号 -> 虹膜码
        public Dictionary<string, string> CodeList = new Dictionary<string, string>();

        /// <summary>
        /// Stores the given dictionary itself, not a copy; anyone still holding the old CodeList
        /// keeps the old map.
        /// </summary>
        public void CreateList(Dictionary<string, string> codes)
        {
            CodeList = codes;
        }
    }
}
