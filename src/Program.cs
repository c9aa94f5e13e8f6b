/*
 * Starts the program. Start reads appSettings into ProMemory, creates the shared services and
 * loads the iris codes when the local database opens. It then starts a one-second camera timer and
 * the socket listener and returns Form1 or Form2, which Main runs on the STA thread. The tests
 * call Start on their own STA thread.
 */
using System;
using System.Windows.Forms;
using irisDataBase;
using irisHelper;
using irisIoControll;
using irisRefactor.FrmService;
using irisRefactor.IrisCamera;
using irisRefactor.IrisScoket;

namespace irisRefactor
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(Start());
        }

        /// <summary>
        /// 读配置，创建共享对象，加载虹膜码，启动相机定时器与监听，返回所配置的界面
        /// </summary>
        internal static Form Start()
        {
            ProMemory.formType = ConfigHelper.GetAppConfig("formType");
            ProMemory.hostIp = ConfigHelper.GetAppConfig("hostIp");
            ProMemory.appConfig = new AppConfig();
            // A missing Language key gives 0, since Convert.ToInt32 of null is 0; a non-numeric
            // value throws and stops startup.
            ProMemory.appConfig.Language = Convert.ToInt32(ConfigHelper.GetAppConfig("Language"));
            ProMemory.appConfig.DbLocalConfig = ReadDbConfig("Local");
            ProMemory.appConfig.DbServerConfig = ReadDbConfig("Server");

            ProMemory.cameraController = CameraController.GetInstance();
            ProMemory.IoControllService = new IoControllService();
            ProMemory.irisDataService = new IrisDataService();
            ProMemory.irisSynchDataService = new IrisSynchDataService();
            ProMemory.proConfig = new ProConfig();

            //连接保持打开，相机连接前由timerCamera_Tick断开
            if (DatabaseLocal.OpenDB(ProMemory.appConfig.DbLocalConfig) == 0)
                ProMemory.proConfig.CodeListMgr.CreateList(ProMemory.irisDataService.getAllIrisCodeLocal());

            // This is a Windows Forms timer, so Tick runs on this thread's message loop, the one
            // Application.Run later drives; the controller must already exist to subscribe.
            ProMemory.timerCamera = new Timer();
            ProMemory.timerCamera.Interval = 1000;
            ProMemory.timerCamera.Tick += ProMemory.cameraController.timerCamera_Tick;
            ProMemory.timerCamera.Start();

            new SocketHelper().start();

            // Any other value, including a missing key, gives the landscape Form1.
            if (ProMemory.formType == "2")
                return Form2.GetInstance();
            return Form1.GetInstance();
        }

        /// <summary>
        /// Key names come from name: "Local" reads DbLocalIp, DbLocalName, DbLocalUser and
        /// DbLocalPassword, while "Server" reads ServerIp, DbServerName and so on. Both share
        /// ServerAppPort and ListenPort, and a missing key leaves its field null.
        /// </summary>
        private static DbConfig ReadDbConfig(string name)
        {
            DbConfig config = new DbConfig();
            config.ServerIp = ConfigHelper.GetAppConfig(name == "Local" ? "DbLocalIp" : "ServerIp");
            config.DbName = ConfigHelper.GetAppConfig("Db" + name + "Name");
            config.User = ConfigHelper.GetAppConfig("Db" + name + "User");
            config.Password = ConfigHelper.GetAppConfig("Db" + name + "Password");
            config.ServerAppPort = ConfigHelper.GetAppConfig("ServerAppPort");
            config.ListenPort = ConfigHelper.GetAppConfig("ListenPort");
            return config;
        }
    }
}
