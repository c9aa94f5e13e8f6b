/*
 * Listens over TCP on the configured ListenPort and reads each connection until the client closes
 * its side. It then replies "ok" and dispatches on the text. Commands open the door, clear or load
 * data pushed from an offline collector, pull a full update from the server database, or apply
 * person and permission changes. Database jobs open DatabaseLocal (and DatabaseServer for full
 * updates), rebuild the iris code list and show a result banner for three seconds.
 * ProMemory.isSyning blocks camera grabbing during a job; clearing it and calling a camera trigger
 * method resumes capture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using irisDataBase;
using irisHelper;
using irisIoControll;
using irisRefactor.FrmService;
using irisRefactor.IrisCamera;
using irisRefactor.IrisDoor;
using System.Windows.Forms;
using System.Drawing;

namespace irisRefactor.IrisScoket
{
    class SocketHelper
    {
        /// <summary>
        /// Each accepted socket and its "ip:port" text are appended together, so equal indexes name
        /// the same client. Nothing in this class removes entries.
        /// </summary>
        private List<Socket> allClientSocket = new List<Socket>();
        private List<String> allClientIp = new List<string>();

        public static Socket serverSocket;
        /// <summary>
        /// Overwritten on every Accept. The receive thread gets the socket as its start argument,
        /// so a later accept does not change the connection already being read.
        /// </summary>
        private static Socket clientSocket;


        /// <summary>
        /// Instance flag set while a sync waits for jobRuning to clear. ReceiveMessage drops new
        /// connections while it is true, and the update paths reset it.
        /// </summary>
        private bool isWait = false;

        //服务端启动监听，传入监听端口
        public void start()
        {
            IPAddress ip = IPAddress.Any;
            // ListenPort is text in the config. Convert.ToInt32 throws on a non-numeric value and
            // Bind throws if the port is taken, both before the listener thread exists.
            int port = Convert.ToInt32(ProMemory.appConfig.DbServerConfig.ListenPort);

            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream,ProtocolType.Tcp);
            serverSocket.Bind(new IPEndPoint(ip, port));
            // Up to 10 pending connections may queue. The accept loop runs on a background thread,
            // so it does not keep the process alive by itself.
            serverSocket.Listen(10);
            Thread myThread = new Thread(ListenClientConnect);
            myThread.IsBackground = true;
            myThread.Start();
            LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "开始监听..." + port);
        }
        /// <summary>
        /// 监听客户端请求的方法
        /// </summary>
        private void ListenClientConnect()
        {
            while (true)
            {
                // Accept blocks until a client connects. Each connection gets its own foreground
                // receive thread, so a read still in progress keeps the process running.
                clientSocket = serverSocket.Accept();
                IPAddress ips = (clientSocket.RemoteEndPoint as IPEndPoint).Address;
                int ports = (clientSocket.RemoteEndPoint as IPEndPoint).Port;

                allClientSocket.Add(clientSocket);
                allClientIp.Add(ips.ToString() + ":" + ports.ToString());

                Thread receiveThread = new Thread(ReceiveMessage);
                receiveThread.Start(clientSocket);
            }
        }

        /// <summary>
        /// 获取ipv4
        /// </summary>
        /// <returns></returns>
        private string GetHostIPv4()
        {
            // When several IPv4 addresses exist, the last one in AddressList wins. With none, the
            // empty string is returned and stored.
            string hostIPv4 = "";
            IPHostEntry _IPHostEntry = Dns.GetHostEntry(Dns.GetHostName());
            if (_IPHostEntry.AddressList.Length > 0)
            {
                foreach (IPAddress _IPAddress in _IPHostEntry.AddressList)
                {
                    if (_IPAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        hostIPv4 = _IPAddress.ToString();
                    }
                }
            }
            return hostIPv4;
        }

        /// <summary>
        /// 写Ip地址
        /// </summary>
        private void writeIpConfig()
        {
            // Called for every received connection, so ProMemory.hostIp follows address changes.
            // The value is read back from the config, not taken from ipAdress.
            string ipAdress = GetHostIPv4();
            ConfigHelper.UpdateAppConfig("hostIp", ipAdress);
            ProMemory.hostIp = ConfigHelper.GetAppConfig("hostIp");
        }

        /// <summary>
        /// 接收客户端消息的方法
        /// </summary>
        /// <param name="clientSocket"></param>
        private void ReceiveMessage(object clientSocket)
        {
            Socket myClientSocket = (Socket)clientSocket;
            int rcvlen = 0;     //已接收数据的大小  
            byte[] rcvbyte = new byte[1024];    //存储内容  
            MemoryStream stream = new MemoryStream();
            bool isSyningSet = false;   //本连接是否置了同步标志
            // Runs before the isWait check, so even a connection that is dropped refreshes the
            // stored host IP.
            writeIpConfig();
            try
            {
                // While another sync waits for the camera job to end, this connection is closed by
                // the finally block without a read or a reply.
                if (isWait) return;
                // Receive returns 0 only after the client shuts down its sending side. The client
                // must do that after sending the command before this loop ends and "ok" is sent.
                while ((rcvlen = myClientSocket.Receive(rcvbyte)) > 0)
                {
                    //接收剩余的数据，无需定位  
                    stream.Write(rcvbyte, 0, rcvlen);
                }
                //刷新写入流  
                stream.Flush();
                byte[] buffer = stream.ToArray();
                // The whole payload is decoded as one UTF-8 string after all 1024-byte chunks are
                // joined, so a multibyte character split across two reads still decodes whole.
                string msg = Encoding.UTF8.GetString(buffer, 0, buffer.Length);

                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "接收到更新信息");

                // This "ok" only confirms receipt, before any work is done. The person and
                // permission commands later send a second "ok" or "fail" on the same socket.
                byte[] data = System.Text.Encoding.ASCII.GetBytes("ok");
                myClientSocket.Send(data);

                // Spins until the camera's jobRuning flag clears, setting isWait meanwhile so
                // later connections are dropped at the check above.
                while (ProMemory.jobRuning) { isWait = true;  }
                // If a sync is already running, this command is discarded after its
                // acknowledgement. isSyningSet stays false, so the catch block does not clear the
                // other sync's flag.
                if (ProMemory.isSyning) return;
                ProMemory.isSyning = true;
                isSyningSet = true;
                ProMemory.IoControllService.setYellowFlash(false);
                // Yellow flashing is turned off, and half a second passes before the command is
                // handled.
                Thread.Sleep(500);
                dealScoketMsg(myClientSocket,msg);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "处理客户端消息失败：" + ex.Message);
                //复位同步标志并恢复取流，否则之后的同步都被跳过
                if (isSyningSet)
                {
                    isWait = false;
                    ProMemory.isSyning = false;
                    ProMemory.cameraController.ContinuousShot_TriggerOff();
                }
                //客户端已断开时不能再Shutdown
                if (myClientSocket.Connected)
                    myClientSocket.Shutdown(SocketShutdown.Both);
                myClientSocket.Close();

            }
            finally
            {
                // Runs on both paths; closing again after the catch block already closed the
                // socket has no further effect.
                myClientSocket.Close();
            }
        }

        /// <summary>
        /// 处理后台的传值
        /// </summary>
        /// <param name="myClientSocket"></param>
        /// <param name="msg"></param>
        public void dealScoketMsg(Socket myClientSocket, string msg)
        {
            // "open" and "update" must match exactly, while the other commands are found with
            // Contains. A payload with extra text around "open" therefore falls to the later
            // checks or to the unknown case.
            if (msg == "open")
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "接收到后台的开门指令open...");
                
                // The door is opened only when the doorSystemEnable setting is exactly the string
                // "true".
                if (ConfigHelper.GetAppConfig("doorSystemEnable") == "true")
                {
                    DoorSystem.open();
                }
                // "open" needs no database work, so the sync flags are cleared and free-run
                // grabbing restarts at once.
                isWait = false;
                ProMemory.isSyning = false;
                ProMemory.cameraController.ContinuousShot_TriggerOff();
            }
            else if (msg.Contains("clear from offline"))
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "接收到离线采集端清空命令...");

                int result = -1;

                //更新本地数据库
                try
                {
                    // Runs on the receive thread, unlike the other database commands. CreateList
                    // and CloseDB run even when OpenDB returned non-zero.
                    result = DatabaseLocal.OpenDB(ProMemory.appConfig.DbLocalConfig);
                    if (result == 0)
                    {
                        result = ProMemory.irisSynchDataService.clearTableFromOffline();
                    }
                    ProMemory.proConfig.CodeListMgr.CreateList(ProMemory.irisDataService.getAllIrisCodeLocal());
                    DatabaseLocal.CloseDB();
                }
                catch (Exception ex)
                {
                    result = -1;
                    DatabaseLocal.CloseDB();
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据库清空失败" + ex.Message);
                }
                finally
                {
                    // The flags are reset and grabbing restarts whether the clear succeeded or
                    // threw.
                    isWait = false;
                    ProMemory.isSyning = false;
                    ProMemory.cameraController.ContinuousShot_TriggerOff();
                }
            }
            else if (msg.Contains("data from offline"))
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "接收到离线采集端的数据...");

                // Removes every occurrence of the marker and keeps the rest in the static
                // dataFromOffline for the worker thread; for example, "data from offlineXYZ"
                // leaves "XYZ".
                dataFromOffline = msg.Replace("data from offline", "");

                if(ProMemory.formType == "1")
                {
                    Form1.GetInstance().panel1.Visible = true;
                    Form1.GetInstance().label6.ForeColor = Color.LimeGreen;
                    Form1.GetInstance().label6.Text = "更新数据库中，请稍候...";
                    // The waiting banner is set and the form is put to sleep before the worker
                    // starts; Form2 also forces a panel repaint.
                    Form1.GetInstance().ReInitializeToSleep();
                }
                else if (ProMemory.formType == "2")
                {
                    Form2.GetInstance().panel1.Visible = true;
                    Form2.GetInstance().label6.ForeColor = Color.LimeGreen;
                    Form2.GetInstance().label6.Text = "更新数据库中，请稍候...";
                    Form2.GetInstance().panel1.Refresh();
                    Form2.GetInstance().ReInitializeToSleep();
                }              

                // dealScoketMsg returns right after starting the worker, so ReceiveMessage closes
                // the socket and the result appears only on screen.
                Thread updateThread = new Thread(updateDatabaseFromOffline);
                updateThread.Name = "syncScoketFromOffline";
                updateThread.IsBackground = true;
                updateThread.Start();
            }
            else if (msg == "update")
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "接收到后台的数据库更新指令update...");

                if (ProMemory.formType == "1")
                {
                    Form1.GetInstance().panel1.Visible = true;
                    Form1.GetInstance().label6.ForeColor = Color.LimeGreen;
                    Form1.GetInstance().label6.Text = "正在更新数据库，请稍候...";
                    Form1.GetInstance().ReInitializeToSleep();
                }
                else if (ProMemory.formType == "2")
                {
                    Form2.GetInstance().panel1.Visible = true;
                    Form2.GetInstance().label6.ForeColor = Color.LimeGreen;
                    Form2.GetInstance().label6.Text = "正在更新数据库，请稍候...";
                    Form2.GetInstance().panel1.Refresh();
                    Form2.GetInstance().ReInitializeToSleep();
                }
                // updateDatabase reports its result to the server over HTTP, not on this socket,
                // which is closed once this method returns.
                Thread updateThread = new Thread(updateDatabase);
                updateThread.Name = "syncScoket";
                updateThread.IsBackground = true;
                updateThread.Start();
            }
            else if (msg.Contains("addPerson:") || msg.Contains("addPermission:") || msg.Contains("deletePermission:") || msg.Contains("deletePerson:") ) 
            {
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "接收到后台的更新授权数据...");

                // The whole message, command prefix included, is passed on to
                // updateTableFromServer.
                dataFromServer = msg;

                if (ProMemory.formType == "1")
                {
                    Form1.GetInstance().panel1.Visible = true;
                    Form1.GetInstance().label6.ForeColor = Color.LimeGreen;
                    Form1.GetInstance().label6.Text = "更新数据库中，请稍候...";
                    Form1.GetInstance().ReInitializeToSleep();
                }
                else if (ProMemory.formType == "2")
                {
                    Form2.GetInstance().panel1.Visible = true;
                    Form2.GetInstance().label6.ForeColor = Color.LimeGreen;
                    Form2.GetInstance().label6.Text = "更新数据库中，请稍候...";
                    Form2.GetInstance().ReInitializeToSleep();
                }

                // 99 marks the job as pending. updateDatabaseFromServer writes its result here
                // when done, and the loop below polls for it.
                resultRealTime = 99;
                Thread updateThread = new Thread(updateDatabaseFromServer);
                updateThread.Name = "syncScoketFromServer";
                updateThread.IsBackground = true;
                updateThread.Start();

                // Spins on the receive thread until the worker stores 0 or -1, then replies "ok"
                // or "fail" on the socket, which is still open.
                while (true)
                {
                    if(resultRealTime == 0)
                    {
                        myClientSocket.Send(Encoding.ASCII.GetBytes("ok"));
                        // Here, not in the worker, isSyning is cleared and capture restarts, with
                        // TriggerOn chosen when the camera was waiting for the sensor.
                        ProMemory.isSyning = false;
                        if (ProMemory.isWait)
                            ProMemory.cameraController.ContinuousShot_TriggerOn();
                        
                        else
                            ProMemory.cameraController.ContinuousShot_TriggerOff();
                        return;
                    }
                    else if (resultRealTime == -1)
                    {
                        myClientSocket.Send(Encoding.ASCII.GetBytes("fail"));
                        ProMemory.isSyning = false;
                        if (ProMemory.isWait)
                            ProMemory.cameraController.ContinuousShot_TriggerOn();
                        
                        else
                            ProMemory.cameraController.ContinuousShot_TriggerOff();
                        return;
                    }
                }
            }
            else
            {
                //无法识别的指令，结束本次同步
                isWait = false;
                ProMemory.isSyning = false;
            }
        }

        /// <summary>
        /// 从服务器数据库更新本地数据库
        /// </summary>
        public void updateDatabase()
        {
            int result = -1;
            string data = "";

            //更新本地数据库
            try
            {
                // The server connection is opened before the local one, and each OpenDB must
                // return 0 before updateTable runs. data is passed by ref and later sent to the
                // server as the msg value.
                result = DatabaseServer.OpenDB(ProMemory.appConfig.DbServerConfig);
                if (result == 0)
                {
                    result = DatabaseLocal.OpenDB(ProMemory.appConfig.DbLocalConfig);
                    if (result == 0)
                    {
                        result = ProMemory.irisSynchDataService.updateTable(ref data);
                    }
                }
                // CreateList and both CloseDB calls run even when one of the opens failed.
                ProMemory.proConfig.CodeListMgr.CreateList(ProMemory.irisDataService.getAllIrisCodeLocal());
                DatabaseServer.CloseDB();
                DatabaseLocal.CloseDB();
            }
            catch (Exception ex)
            {
                result = -1;
                // After an exception the server is told "fail". When an open failed without
                // throwing, data stays empty and msg is sent empty.
                data = "fail";
                DatabaseServer.CloseDB();
                DatabaseLocal.CloseDB();
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "updateDatabase 数据库同步失败" + ex.Message);
            }
            finally
            {
                //通知服务器更新结果
                try
                {
                    string ip = ProMemory.appConfig.DbServerConfig.ServerIp;
                    string port = ProMemory.appConfig.DbServerConfig.ServerAppPort;

                    // The result goes in the query string, joined without URL encoding. Http sends
                    // a POST with no body because no data argument is given.
                    Http("http://" + ip + ":" + port + "/device/receiveMsg?" + "msg=" + data);
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "回调信息：" + "http://" + ip + ":" + port + "/device/receiveMsg?" + "msg=" + data);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "通知服务器数据库同步结果失败：" + ex.Message);
                }

                // Success and failure differ only in banner colour, text and log line. Both clear
                // isSyning after three seconds on a separate thread and then resume capture.
                if (result == 0)
                {
                    if (ProMemory.formType == "1")
                    {
                        Form1.GetInstance().panel1.Visible = true;
                        Form1.GetInstance().label6.ForeColor = Color.LimeGreen;
                        Form1.GetInstance().label6.Text = "数据库更新成功！";
                    }
                    else if (ProMemory.formType == "2")
                    { }
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据库同步成功");

                    //延时3s   lable显示
                    Thread mThread = new Thread(delegate ()
                    {
                        // The delay runs on its own thread, so this worker ends at once. isSyning
                        // stays true for those three seconds, and Grabbing calls are skipped until
                        // it clears.
                        Thread.Sleep(3000);

                        if (ProMemory.formType == "1")
                            Form1.GetInstance().panel1.Visible = false;
                        else if (ProMemory.formType == "2")
                            Form2.GetInstance().panel1.Visible = false;

                        ProMemory.isSyning = false;

                        if (ProMemory.isWait)
                            ProMemory.cameraController.ContinuousShot_TriggerOn();

                        else
                            ProMemory.cameraController.ContinuousShot_TriggerOff();

                    });
                    mThread.Start();
                }
                else
                {
                    if (ProMemory.formType == "1")
                    {
                        Form1.GetInstance().panel1.Visible = true;
                        Form1.GetInstance().label6.ForeColor = Color.OrangeRed;
                        Form1.GetInstance().label6.Text = "数据库更新失败！";
                    }
                    else if (ProMemory.formType == "2")
                    { }
                    Thread mThread = new Thread(delegate ()
                    {
                        Thread.Sleep(3000);

                        if (ProMemory.formType == "1")
                            Form1.GetInstance().panel1.Visible = false;
                        else if (ProMemory.formType == "2")
                            Form2.GetInstance().panel1.Visible = false;                            

                        ProMemory.isSyning = false;                        

                        if (ProMemory.isWait)
                            ProMemory.cameraController.ContinuousShot_TriggerOn();

                        else
                            ProMemory.cameraController.ContinuousShot_TriggerOff();
                    });
                    mThread.Start();
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据库同步失败");
                }

                // isWait is reset right away, before the delayed thread clears isSyning.
                isWait = false;
            }
        }

        /// <summary>
        /// 通过离线采集端推送的数据更新本地数据库
        /// </summary>
        public void updateDatabaseFromOffline()
        {
            int result = -1;

            try
            {
                result = DatabaseLocal.OpenDB(ProMemory.appConfig.DbLocalConfig);
                if (result == 0)
                {
                    // dataFromOffline is cleared only after a successful open; otherwise the
                    // payload stays until the next offline push replaces it.
                    result = ProMemory.irisSynchDataService.updateTableFromOffline(dataFromOffline);
                    dataFromOffline = "";
                }
                ProMemory.proConfig.CodeListMgr.CreateList(ProMemory.irisDataService.getAllIrisCodeLocal());
                DatabaseLocal.CloseDB();
            }
            catch (Exception ex)
            {
                result = -1;
                DatabaseLocal.CloseDB();

                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "updateDatabase 数据库同步失败" + ex.Message);

            }
            finally
            {
                // Same banner and delayed resume as updateDatabase, but nothing is reported over
                // HTTP.
                if (result == 0)
                {
                    if (ProMemory.formType == "1")
                    {
                        Form1.GetInstance().panel1.Visible = true;
                        Form1.GetInstance().label6.ForeColor = Color.LimeGreen;
                        Form1.GetInstance().label6.Text = "数据库更新成功！";
                    }
                    else if (ProMemory.formType == "2")
                    { }
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据库更新成功");

                    //延时3s   lable显示
                    Thread mThread = new Thread(delegate ()
                    {
                        Thread.Sleep(3000);
                        if (ProMemory.formType == "1")
                            Form1.GetInstance().panel1.Visible = false;
                        else if (ProMemory.formType == "2")
                            Form2.GetInstance().panel1.Visible = false;
                        ProMemory.isSyning = false;
                        if (ProMemory.isWait)
                            ProMemory.cameraController.ContinuousShot_TriggerOn();
                        else
                            ProMemory.cameraController.ContinuousShot_TriggerOff();
                    });
                    mThread.Start();
                }
                else
                {
                    if (ProMemory.formType == "1")
                    {
                        Form1.GetInstance().panel1.Visible = true;
                        Form1.GetInstance().label6.ForeColor = Color.OrangeRed;
                        Form1.GetInstance().label6.Text = "数据库更新失败！";
                    }
                    else if (ProMemory.formType == "2")
                    { }
                    Thread mThread = new Thread(delegate ()
                    {
                        Thread.Sleep(3000);

                        if (ProMemory.formType == "1")
                            Form1.GetInstance().panel1.Visible = false;
                        else if (ProMemory.formType == "2")
                            Form2.GetInstance().panel1.Visible = false;
                        ProMemory.isSyning = false;

                        if (ProMemory.isWait)
                            ProMemory.cameraController.ContinuousShot_TriggerOn();
                        else
                            ProMemory.cameraController.ContinuousShot_TriggerOff();
                    });
                    mThread.Start();

                    // Here isWait is reset only on the failure path.
                    isWait = false;

                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据库更新失败");
                }
            }
        }


        /// <summary>
        /// Static hand-off values: dealScoketMsg writes them before starting a worker thread, and
        /// that worker clears them after use.
        /// </summary>
        private static string dataFromOffline = "";
        private static string dataFromServer = "";

        /// <summary>
        /// 99 means still running. updateDatabaseFromServer stores its final result here, 0 on
        /// success.
        /// </summary>
        private static int resultRealTime = 99;

        /// <summary>
        /// 通过后台推送的消息更新数据
        /// </summary>
        public void updateDatabaseFromServer()
        {
            int result = -1;

            try
            {
                result = DatabaseLocal.OpenDB(ProMemory.appConfig.DbLocalConfig);
                if (result == 0)
                {
                    result = ProMemory.irisSynchDataService.updateTableFromServer(dataFromServer);
                    dataFromServer = "";
                }
                ProMemory.proConfig.CodeListMgr.CreateList(ProMemory.irisDataService.getAllIrisCodeLocal());
                DatabaseLocal.CloseDB();
            }
            catch (Exception ex)
            {
                result = -1;
                DatabaseLocal.CloseDB();
                LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "updateDatabase 数据库同步失败" + ex.Message);
            }
            finally
            {
                // Unlike the other workers, the delayed thread here only hides the banner. The
                // loop in dealScoketMsg handles isSyning and capture once resultRealTime is set.
                if (result == 0)
                {
                    if (ProMemory.formType == "1")
                    {
                        Form1.GetInstance().panel1.Visible = true;
                        Form1.GetInstance().label6.ForeColor = Color.LimeGreen;
                        Form1.GetInstance().label6.Text = "数据库更新成功！";
                    }
                    else if (ProMemory.formType == "2")
                    { }
                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据库更新成功");

                    //延时3s   lable显示
                    Thread mThread = new Thread(delegate ()
                    {
                        Thread.Sleep(3000);
                        if (ProMemory.formType == "1")
                            Form1.GetInstance().panel1.Visible = false;
                        else if (ProMemory.formType == "2")
                            Form2.GetInstance().panel1.Visible = false;
                    });
                    mThread.Start();
                }
                else
                {
                    if (ProMemory.formType == "1")
                    {
                        Form1.GetInstance().panel1.Visible = true;
                        Form1.GetInstance().label6.ForeColor = Color.OrangeRed;
                        Form1.GetInstance().label6.Text = "数据库更新失败！";
                    }
                    else if (ProMemory.formType == "2")
                    { }
                    Thread mThread = new Thread(delegate ()
                    {
                        Thread.Sleep(3000);

                        if (ProMemory.formType == "1")
                            Form1.GetInstance().panel1.Visible = false;
                        else if (ProMemory.formType == "2")
                            Form2.GetInstance().panel1.Visible = false;
                    });
                    mThread.Start();

                    LogHelper.WriteLog(MethodBase.GetCurrentMethod().DeclaringType, "数据库更新失败");
                }

                isWait = false;
                // Written last, after the banner thread has started, so the waiting loop sees a
                // result only once the on-screen state is set.
                resultRealTime = result;
            }
        }

        /// <summary>
        /// POST请求与获取结果
        /// </summary>
        /// <param name="url"></param>
        /// <param name="header"></param>
        /// <param name="data"></param>
        public void Http(string url, Hashtable header = null, string data = null)
        {
            // Sends a POST whose body is written only when data is non-empty. The response is read
            // to the end and discarded. An error HTTP status makes GetResponse throw a
            // WebException, which updateDatabase catches and logs.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = "application/json;charset=utf-8";
            if (header != null)
            {
                foreach (var key in header.Keys)
                {
                    // Headers.Add throws for restricted headers that HttpWebRequest exposes as
                    // properties, such as Content-Type.
                    req.Headers.Add(key.ToString(), header[key].ToString());
                }
            }
            //data参数字符串
            if (!string.IsNullOrEmpty(data))
            {
                Stream requestStream = req.GetRequestStream();
                //转为字节数组并写入请求流
                byte[] bs = Encoding.UTF8.GetBytes(data);
                requestStream.Write(bs, 0, bs.Length);
                requestStream.Close();
            }

            //获取响应参数
            WebResponse responses = req.GetResponse();
            Stream htmlStream = responses.GetResponseStream();
            StreamReader streamReader = new StreamReader(htmlStream, Encoding.GetEncoding("utf-8"));

            //读取String类型结果
            string htmlContent = streamReader.ReadToEnd();

            streamReader.Close();
            htmlStream.Close();
        }
    }
}
