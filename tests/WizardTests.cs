/*
 * Drives the Windows Forms wizard inside the test process. Gui and Controller are joined both
 * ways, clicks are made by calling btnNext_Click, and the shown panel is read through Gui's
 * private myUserControl field. Files go straight into the Worker's folders and the device into
 * this process's HKLM, so no separate run or TakeRegistry is involved. The window lives on its own
 * STA thread, and its failures are rethrown on the test thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace MelviRex.Tests
{
    /// <summary>The wizard window, with Gui and Controller joined as Program joins them.</summary>
    public class WizardTests
    {
        /// <summary>
        /// Panel texts are compared with the same resource strings the wizard shows.
        /// </summary>
        private readonly ResourceManager texts = new ResourceManager("MelviRex.Resources.MelviRex", typeof(Gui).Assembly);

        [Fact]
        public void WizardWaitsForTheDeviceThenCleansWhatIsTicked()
        {
            string data = Path.Combine(MelviRexRun.WorkerPath("userDataDirMisalia"), "GalrotroMobileBroadband.mdb");
            string settings = Path.Combine(MelviRexRun.WorkerPath("userDataDirVmc"), "SmsProfile.XML");
            foreach (var file in new[] { data, settings })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "x");
            }
            CommandLineTests.AttachDevice(1);

            try
            {
                OnUiThread(() =>
                {
                    var controller = new Controller();
                    var gui = new Gui();
                    gui.SetController(controller);
                    controller.SetGui(gui);
                    gui.Show();
                    gui.Run();
                    var panels = (GuiPanels)typeof(Gui).GetField("myUserControl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gui);

                    Assert.Equal(texts.GetString("strWelcomeScreenPanelMid"), panels.getPanelMid1Textbox().Text);

                    gui.btnNext_Click();
                    Assert.True(gui.Controls.Contains(panels.getPanelMid2()));
                    Assert.Equal(texts.GetString("strDeviceCheckScreenPanelMid"), panels.getPanelMid2Textbox().Text);
                    // The device written with ReferenceCount 1 is still attached, so Next keeps
                    // the device check panel.
                    gui.btnNext_Click();
                    Assert.True(gui.Controls.Contains(panels.getPanelMid2()));

                    // Rewrites the count to 0, after which the device no longer counts and Next
                    // moves to the options panel.
                    CommandLineTests.AttachDevice(0);
                    gui.btnNext_Click();
                    Assert.True(gui.Controls.Contains(panels.getPanelMid3()));

                    panels.getCheckBoxData().Checked = true;
                    panels.getCheckBoxSettings().Checked = true;
                    gui.btnNext_Click();
                    // The cleanup finishes after the click returns. The loop pumps the window's
                    // message queue while it waits, up to 60 seconds, for the result panel.
                    var watch = Stopwatch.StartNew();
                    while (!gui.Controls.Contains(panels.getPanelMid5()) && watch.Elapsed < TimeSpan.FromSeconds(60))
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }

                    Assert.Equal(texts.GetString("strCompleteOrNotScreenPanelMidOk"), panels.getPanelMid5Textbox().Text);
                    Assert.Equal(panels.getProgressBar().Maximum, panels.getProgressBar().Value);
                    gui.Close();
                });
            }
            finally
            {
                // Runs even when an assertion fails, so the device keys do not reach later tests
                // that share this store.
                Registry.LocalMachine.DeleteSubKeyTree("SYSTEM", false);
            }
            // Checked after the UI thread has ended and the window is closed.
            Assert.False(File.Exists(data));
            Assert.False(File.Exists(settings));
        }

        /// <summary>Runs the window on a thread of its own, as Program's Main thread runs it.</summary>
        private static void OnUiThread(Action action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            // Windows Forms needs a single-threaded apartment thread for its windows.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
