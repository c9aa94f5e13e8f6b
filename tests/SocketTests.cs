/*
 * Tests drive the app's listening socket the way the back end does. Each opens a TCP connection to
 * the configured ListenPort, sends one command and checks the reply text, the iris_local tables,
 * the in-memory code list and the messages shown in label6. The constructor settles the fixture
 * and records every label6 change, so a test can assert the exact message sequence. The update
 * test runs an HttpListener on the server app port to catch the completion report. Tests that
 * change config values or ProMemory fields restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using irisHelper;
using irisRefactor;
using irisRefactor.FrmService;
using irisRefactor.IrisDoor;
using Xunit;

[Collection("app")]
public class SocketTests
{
    private readonly AppFixture app;
    private readonly List<string> messages = new List<string>();

    public SocketTests(AppFixture app)
    {
        this.app = app;
        app.Settle();
        // Text changes raised off the UI thread get a marker prefix, so an exact expected list
        // fails if a message comes from a background thread. The list is locked because changes
        // can arrive from several threads.
        Form1.GetInstance().label6.TextChanged += (s, e) => { lock (messages) messages.Add((Form1.GetInstance().InvokeRequired ? "非界面线程：" : "") + Form1.GetInstance().label6.Text); };
    }

    /// <summary>
    /// 像后台那样发一条指令，读到连接关闭为止
    /// </summary>
    private static string Send(string msg)
    {
        using (TcpClient client = new TcpClient("127.0.0.1", int.Parse(ConfigHelper.GetAppConfig("ListenPort"))))
        {
            NetworkStream stream = client.GetStream();
            byte[] data = Encoding.UTF8.GetBytes(msg);
            stream.Write(data, 0, data.Length);
            // Shutting down the send side marks the end of the command. The loop reads until Read
            // returns 0 when the app closes, so replies sent in pieces are joined, for example
            // "ok" and "ok" into "okok".
            client.Client.Shutdown(SocketShutdown.Send);
            StringBuilder reply = new StringBuilder();
            byte[] buffer = new byte[1024];
            int n;
            while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                reply.Append(Encoding.ASCII.GetString(buffer, 0, n));
            return reply.ToString();
        }
    }

    /// <summary>
    /// 发一条指令，读到第一条回复后异常断开
    /// </summary>
    private static void SendAndAbort(string msg)
    {
        TcpClient client = new TcpClient("127.0.0.1", int.Parse(ConfigHelper.GetAppConfig("ListenPort")));
        client.GetStream().Write(Encoding.UTF8.GetBytes(msg), 0, Encoding.UTF8.GetByteCount(msg));
        client.Client.Shutdown(SocketShutdown.Send);
        // Only the first two reply bytes are read. Zero linger then makes Close reset the
        // connection, so the app loses its peer before sending its second reply.
        client.GetStream().Read(new byte[2], 0, 2);
        client.Client.LingerState = new LingerOption(true, 0);
        client.Close();
    }

    private static string Local(string table)
    {
        // Per the assertions, fields are joined by commas and rows by semicolons, e.g.
        // "o1,王五,OC1;o2,赵六,OC2", and an empty table gives "".
        return AppFixture.Rows("iris_local", "SELECT * FROM " + table + " ORDER BY person_id");
    }

    [Fact]
    public void OpenOpensDoorWhenEnabledAndWritesHostIp()
    {
        // hostIp is blanked first, so the final checks prove a command wrote the caller's IPv4
        // address to both config and ProMemory. An unknown command still gets "ok".
        ConfigHelper.UpdateAppConfig("hostIp", "");
        int opened = DoorSystem.openCount;
        try
        {
            Assert.Equal("ok", Send("unknown"));
            Assert.Equal("ok", Send("open"));
            Assert.Equal(opened + 1, DoorSystem.openCount);
            Assert.True(ProMemory.m_bGrabbing);

            // With the door disabled, "open" still replies "ok" but the count stays at opened + 1.
            // The finally block re-enables the door for the other tests.
            ConfigHelper.UpdateAppConfig("doorSystemEnable", "false");
            Assert.Equal("ok", Send("open"));
            Assert.Equal(opened + 1, DoorSystem.openCount);
        }
        finally
        {
            ConfigHelper.UpdateAppConfig("doorSystemEnable", "true");
        }
        IPAddress ip;
        Assert.True(IPAddress.TryParse(ConfigHelper.GetAppConfig("hostIp"), out ip) && ip.AddressFamily == AddressFamily.InterNetwork);
        Assert.Equal(ProMemory.hostIp, ConfigHelper.GetAppConfig("hostIp"));
    }

    [Fact]
    public void ClearFromOfflineEmptiesTablesAndCodes()
    {
        AppFixture.Exec("iris_local", "REPLACE INTO person VALUES ('c1', 'c', 'CC'); REPLACE INTO permission VALUES ('c1')");
        Assert.Equal("ok", Send("clear from offline"));
        Assert.Equal("", Local("person") + Local("permission"));
        Assert.Empty(ProMemory.proConfig.CodeListMgr.CodeList);
    }

    [Fact]
    public void DataFromOfflineAddsPersons()
    {
        AppFixture.Exec("iris_local", "DELETE FROM person");
        Assert.Equal("ok", Send("data from offline[{\"person_id\":\"o1\",\"name\":\"王五\",\"iris_code\":\"OC1\"},{\"person_id\":\"o2\",\"name\":\"赵六\",\"iris_code\":\"OC2\"}]"));
        // The offline import finishes asynchronously, so the test waits for the success text. It
        // then requires exactly the progress message followed by the success message, neither with
        // the off-thread prefix.
        AppFixture.WaitFor(() => messages.Contains("数据库更新成功！"));
        Assert.Equal(new[] { "更新数据库中，请稍候...", "数据库更新成功！" }, messages);
        Assert.Equal("o1,王五,OC1;o2,赵六,OC2", Local("person"));
        Assert.Equal("OC2", ProMemory.proConfig.CodeListMgr.CodeList["o2"]);
        AppFixture.WaitFor(() => !Form1.GetInstance().panel1.Visible, 5);
    }

    [Fact]
    public void UpdateCopiesServerTablesAndReportsOrFailsWithoutServer()
    {
        AppFixture.Exec("iris_server", "DELETE FROM person; DELETE FROM permission; INSERT INTO person VALUES ('s1', '服务器', 'SC1'); INSERT INTO permission VALUES ('s1')");
        AppFixture.Exec("iris_local", "DELETE FROM permission; REPLACE INTO person VALUES ('l1', 'l', 'LC'); INSERT INTO permission VALUES ('l1')");
        HttpListener server = new HttpListener();
        // The listener must receive the success report within ten seconds. After that, the local
        // tables hold only the server rows, so l1 is gone and s1 is the only code-list key.
        server.Prefixes.Add("http://127.0.0.1:" + ProMemory.appConfig.DbServerConfig.ServerAppPort + "/");
        server.Start();
        try
        {
            IAsyncResult request = server.BeginGetContext(null, null);
            Assert.Equal("ok", Send("update"));
            Assert.True(request.AsyncWaitHandle.WaitOne(10000));
            HttpListenerContext context = server.EndGetContext(request);
            context.Response.Close();
            Assert.Equal("/device/receiveMsg?msg=success", context.Request.Url.PathAndQuery);
        }
        finally
        {
            server.Close();
        }
        Assert.Equal("s1,服务器,SC1", Local("person"));
        Assert.Equal("s1", Local("permission"));
        Assert.Equal(new[] { "s1" }, ProMemory.proConfig.CodeListMgr.CodeList.Keys);

        app.Settle();
        string dbName = ProMemory.appConfig.DbServerConfig.DbName;
        // Pointing DbName at an unreachable database makes the next update fail. The reply is
        // still "ok", the failure shows only in label6, and the earlier s1 copy stays in place.
        ProMemory.appConfig.DbServerConfig.DbName = "iris_unreachable";
        AppFixture.Exec("iris_server", "DELETE FROM person");
        try
        {
            Assert.Equal("ok", Send("update"));
            AppFixture.WaitFor(() => messages.Contains("数据库更新失败！"));
        }
        finally
        {
            ProMemory.appConfig.DbServerConfig.DbName = dbName;
        }
        Assert.Equal("s1,服务器,SC1", Local("person"));
    }

    [Fact]
    public void ServerChangesApplyOneAtATime()
    {
        AppFixture.Exec("iris_local", "DELETE FROM person; DELETE FROM permission");
        // Each change command replies "ok" followed by its result, "ok" or "fail", and is checked
        // before the next command is sent.
        Assert.Equal("okok", Send("addPerson:{\"person_id\":\"a1\",\"name\":\"新人\",\"iris_code\":\"AC1\"}"));
        Assert.Equal("a1,新人,AC1", Local("person"));
        Assert.Equal("AC1", ProMemory.proConfig.CodeListMgr.CodeList["a1"]);
        Assert.Equal("okok", Send("addPermission:a1"));
        Assert.Equal("a1", Local("permission"));
        Assert.Equal("okok", Send("deletePermission:a1"));
        Assert.Equal("", Local("permission"));
        Assert.Equal("okok", Send("deletePerson:a1"));
        Assert.Equal("", Local("person"));

        // After the aborted connection, Settle lets the app finish before the test checks that a2
        // was stored and that the next command is still served.
        SendAndAbort("addPerson:{\"person_id\":\"a2\",\"name\":\"新人\",\"iris_code\":\"AC2\"}");
        app.Settle();
        Assert.Equal("a2,新人,AC2", Local("person"));
        Assert.Equal("okok", Send("addPermission:a2"));
    }

    [Fact]
    public void ServerChangeThatCannotApplyFailsAndChangesNothing()
    {
        AppFixture.Exec("iris_local", "DELETE FROM person; DELETE FROM permission; INSERT INTO person VALUES ('k1', 'k', 'KC'); INSERT INTO permission VALUES ('k1')");
        // Malformed JSON and an empty id both get "okfail", and the seeded k1 rows survive in both
        // tables.
        Assert.Equal("okfail", Send("addPerson:not json"));
        Assert.Equal("okfail", Send("deletePerson:"));
        Assert.Equal("k1,k,KC", Local("person"));
        Assert.Equal("k1", Local("permission"));
    }
}
