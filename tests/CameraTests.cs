/*
 * Tests check the camera side of the running app through the shared "app" fixture. They cover four
 * paths: startup shows the singleton main form with codes loaded; the camera timer warns once with
 * no device, then connects and frames reach the live picture and the image folder; grabbing stops
 * and waits for the sensor file before resuming; and closing Form2 stops saving frames. All tests
 * share static ProMemory state, so they settle the fixture first and leave grabbing running for
 * the next test.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using irisRefactor;
using irisRefactor.FrmService;
using Xunit;

[Collection("app")]
public class CameraTests
{
    private readonly AppFixture app;

    public CameraTests(AppFixture app)
    {
        this.app = app;
    }

    /// <summary>
    /// Counts saved bmp frames under the app's image folder. GetFiles throws if that folder does
    /// not exist.
    /// </summary>
    private static int SavedFrames()
    {
        return Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "image"), "*.bmp").Length;
    }

    [Fact]
    public void StartOpensConfiguredLayoutWithLocalCodes()
    {
        Assert.Same(Form1.GetInstance(), app.form);
        Assert.True(app.form.Visible);
        Assert.Equal("CODE1", app.startCodes["p1"]);
        Assert.Equal("CODE2", app.startCodes["p2"]);
    }

    [Fact]
    public void TimerWarnsWithoutCameraThenConnectsIt()
    {
        // The fixture recorded the no-camera warning at startup. After it, the timer must be off
        // and the captured console must show the lights set green off, red off, yellow on, in that
        // order.
        Assert.Equal("没有检测到相机！", app.noDeviceMessage);
        Assert.False(ProMemory.timerCamera.Enabled);
        Assert.Contains("GreenOff" + Environment.NewLine + "RedOff" + Environment.NewLine + "YellowOn", app.console.ToString());
        Assert.True(ProMemory.m_bGrabbing);
        AppFixture.WaitFor(() => Form1.GetInstance().picLive.Image != null && SavedFrames() > 0);
    }

    [Fact]
    public void SensorRestartsGrabbingAfterTriggerOn()
    {
        app.Settle();
        // Without the sensor file, the trigger-on call on its own thread must stop grabbing, clear
        // the live image and block. The half-second sleep shows it is still waiting, not merely
        // slow to start.
        File.Delete("sensor");
        Thread waiting = new Thread(ProMemory.cameraController.ContinuousShot_TriggerOn);
        waiting.Start();
        AppFixture.WaitFor(() => !ProMemory.m_bGrabbing && Form1.GetInstance().picLive.Image == null);
        Thread.Sleep(500);
        Assert.True(waiting.IsAlive);
        Assert.Null(Form1.GetInstance().picLive.Image);

        // Writing the file must release the waiting thread within five seconds and restart
        // grabbing. The file is deleted again so later tests start without it.
        File.WriteAllText("sensor", "1");
        Assert.True(waiting.Join(5000));
        File.Delete("sensor");
        Assert.True(ProMemory.m_bGrabbing);
        AppFixture.WaitFor(() => Form1.GetInstance().picLive.Image != null);
    }

    [Fact]
    public void Form2ShowsFramesAndClosingItClosesCamera()
    {
        app.Settle();
        // Form type "2" sends frames to Form2. Form2 runs its own message loop on an STA thread,
        // as WinForms controls require.
        ProMemory.formType = "2";
        try
        {
            Form2 form2 = Form2.GetInstance();
            Thread ui = new Thread(() => Application.Run(form2));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            AppFixture.WaitFor(() => form2.IsHandleCreated);
            ProMemory.cameraController.ContinuousShot_TriggerOff();
            AppFixture.WaitFor(() => form2.picLive.Image != null);

            // Close is marshalled onto Form2's thread, so its loop ends and Join returns. The
            // frame count is then sampled twice, one second apart, and must not change.
            form2.Invoke(new MethodInvoker(form2.Close));
            Assert.True(ui.Join(5000));
            Assert.False(ProMemory.m_bGrabbing);
            Thread.Sleep(500);
            int frames = SavedFrames();
            Thread.Sleep(1000);
            Assert.Equal(frames, SavedFrames());
        }
        finally
        {
            // The finally block restores form type "1" and fires the timer tick directly, so
            // grabbing restarts even if an assertion above failed.
            ProMemory.formType = "1";
            ProMemory.cameraController.timerCamera_Tick(null, EventArgs.Empty);
        }
        Assert.True(ProMemory.m_bGrabbing);
    }
}
