/*
 * xUnit fixture, shared by the "app" collection, that starts the program as a user would. It makes
 * a fresh temporary working directory, resets the test databases with two local people, and runs
 * Program.Start and the form on their own STA thread. It then waits for the "提示" box shown without
 * a camera and keeps its text. Finally it plugs in a camera by writing a picture, closes the box
 * and waits until grabbing starts. Tests run one at a time because ProMemory and the forms are
 * process-wide.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using irisRefactor;
using irisRefactor.FrmService;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// 像用户那样启动程序：一开始没有相机，看到提示后插上相机
/// </summary>
public class AppFixture
{
    public Form form;
    public string noDeviceMessage;
    public System.Collections.Generic.Dictionary<string, string> startCodes;
    public StringWriter console = new StringWriter();

    public AppFixture()
    {
        // The camera folder and sensor file are looked up relative to this directory, so each run
        // starts with no camera.
        Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "iris-test-" + Guid.NewGuid().ToString("N"))).FullName;
        string images = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "image");
        if (Directory.Exists(images))
            Directory.Delete(images, true);
        // Captures console output such as "door open" and light changes; Synchronized because
        // several threads write to it.
        Console.SetOut(TextWriter.Synchronized(console));
        foreach (string db in new[] { "iris_local", "iris_server" })
            Exec(db, "DELETE FROM person; DELETE FROM permission");
        Exec("iris_local", "INSERT INTO person VALUES ('p1', '张三', 'CODE1'), ('p2', '李四', 'CODE2'); INSERT INTO permission VALUES ('p1')");

        // startCodes keeps the dictionary loaded at startup; a later CreateList replaces the field
        // but not this reference.
        Thread ui = new Thread(() => { form = Program.Start(); startCodes = ProMemory.proConfig.CodeListMgr.CodeList; Application.Run(form); });
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();

        Form box = null;
        WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "提示")) != null);
        noDeviceMessage = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        PlugInCamera();
        box.BeginInvoke(new MethodInvoker(box.Close));
        WaitFor(() => ProMemory.m_bGrabbing);
    }

    public static void PlugInCamera()
    {
        Directory.CreateDirectory("camera");
        using (var bmp = new System.Drawing.Bitmap(64, 48))
            bmp.Save(Path.Combine("camera", "eye.png"));
    }

    public static void WaitFor(Func<bool> done, int seconds = 15)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Thread.Sleep(50);
        }
    }

    /// <summary>
    /// 等数据库同步与提示结束、相机回到取流
    /// </summary>
    public void Settle()
    {
        // Then waits 1.5 s, longer than the 1000 ms camera timer interval.
        WaitFor(() => !ProMemory.isSyning && !Form1.GetInstance().panel1.Visible);
        Thread.Sleep(1500);
    }

    public static void Exec(string db, string sql)
    {
        using (var conn = new MySqlConnection("Server=127.0.0.1;Database=" + db + ";User ID=iris;Password=iris"))
        {
            conn.Open();
            new MySqlCommand(sql, conn).ExecuteNonQuery();
        }
    }

    public static string Rows(string db, string sql)
    {
        using (var conn = new MySqlConnection("Server=127.0.0.1;Database=" + db + ";User ID=iris;Password=iris"))
        {
            conn.Open();
            var reader = new MySqlCommand(sql, conn).ExecuteReader();
            var rows = new System.Collections.Generic.List<string>();
            while (reader.Read())
                rows.Add(string.Join(",", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i].ToString())));
            return string.Join(";", rows);
        }
    }
}

/// <summary>
/// Tests marked [Collection("app")] share one AppFixture, created before the first of them runs.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture> { }
