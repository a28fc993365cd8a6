/*
 * Drives the Options dialog on its own STA thread and records each window it opens. OkWithDelay
 * seeds two driver values, types a delay, clicks OK and lets a WinForms timer answer the restart
 * prompt and close message boxes. The tests then check the recorded titles and texts, the Global
 * flags, the service state and the registry. One test checks the autostart entry, and one checks
 * the NotFound result.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace VxServer.Tests
{
    /// <summary>
    /// Runs with the service-manager stand-in listing Ynsernet (see the README's test command).
    /// </summary>
    public class OptionsTests
    {
        private const string DriverKey = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\Ynsernet";
        private const string RunKey = "SOFTWARE\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\Run";

        [Fact]
        public void ChangedDelayAcceptedRestartReportsDriverRunning()
        {
            // 250 differs from the seeded 100, so a driver value changed and the prompt must
            // appear.
            List<string> shown = OkWithDelay("250", "btnYes");

            Assert.Equal(new[] { "Restart Driver", "VxComm Driver is running." }, shown);
            Assert.Equal(1u, Global.uiRestartDriver);
            Assert.Equal(0u, Global.uiIsfrmOptionUsed);
            Assert.Equal(ServiceState.Running, RestartDrvClass.GetServiceStatus("Ynsernet"));
            // A DWORD comes back boxed as an int, so it compares equal to 250.
            Assert.Equal(250, Registry.GetValue(DriverKey, "DelayMSAfterWrite", null));
        }

        [Fact]
        public void UnchangedDriverValuesGiveNoPrompt()
        {
            // Typing the seeded 100 changes nothing, so no window opens and OK closes Options.
            Assert.Empty(OkWithDelay("100", "btnYes"));
        }

        [Fact]
        public void DeclinedRestartRestartsNothingAndKeepsOptionsOpen()
        {
            // Stopped first so that a restart after No would show as Running; the service is
            // started again at the end for the other tests.
            RestartDrvClass.StopService("Ynsernet");

            Assert.Equal(new[] { "Restart Driver", "Options still open" }, OkWithDelay("300", "btnNo"));
            Assert.Equal(0u, Global.uiRestartDriver);
            Assert.Equal(ServiceState.Stopped, RestartDrvClass.GetServiceStatus("Ynsernet"));
            RestartDrvClass.StartService("Ynsernet");
        }

        [Fact]
        public void AutostartPointsAtTheProgramWhereverItWasStartedFrom()
        {
            string folder = Directory.GetCurrentDirectory();
            Registry.LocalMachine.CreateSubKey(RunKey).SetValue("VxServer", "checked on load");
            // From the temp folder, a path built from the current directory would name no existing
            // file.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try
            {
                Assert.Empty(OkWithDelay("100", "btnYes"));
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
            }
            RegistryKey runKey = Registry.LocalMachine.OpenSubKey(RunKey, true);
            string exePath = (string)runKey.GetValue("VxServer");
            // Deleted before the assert so a failing run leaves no entry behind.
            runKey.DeleteValue("VxServer");
            Assert.True(File.Exists(exePath), exePath);
        }

        [Fact]
        public void ServiceThatIsNotInstalledReportsNotFound()
        {
            Assert.Equal("NotFound", RestartDrvClass.GetServiceStatus("NoSuchService").ToString());
        }

        /// <summary>
        /// Loads Options with a delay of 100 ms and smart transmit on, types the delay and clicks
        /// OK. Returns the title of the restart prompt and the text of each message box that
        /// opened, in order; the prompt is answered with restartButton and each message box
        /// closed. "Options still open" ends the list when OK left the dialog open.
        /// </summary>
        private static List<string> OkWithDelay(string delay, string restartButton)
        {
            List<string> shown = new List<string>();
            Registry.SetValue(DriverKey, "DelayMSAfterWrite", 100, RegistryValueKind.DWord);
            Registry.SetValue(DriverKey, "EnbDetectRecWhenDelay", 1, RegistryValueKind.DWord);
            Thread ui = new Thread(() =>
            {
                frmOptions options = new frmOptions();
                // A WinForms timer ticks on this thread, also inside the modal loops that
                // PerformClick enters, so it can answer dialogs while the Shown handler waits.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 100;
                timer.Tick += (s, e) =>
                {
                    // ToList takes a copy because closing a form changes OpenForms during the
                    // loop.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != options && f.Visible).ToList())
                    {
                        if (f is frmRestartDriver)
                        {
                            shown.Add(f.Text);
                            ((Button)f.Controls.Find(restartButton, true)[0]).PerformClick();
                        }
                        else
                        {
                            // Any other visible form is taken as a message box, whose text sits in
                            // its non-public field msgbox_text.
                            shown.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                            f.Close();
                        }
                    }
                };
                options.Shown += (s, e) =>
                {
                    options.Controls.Find("txtNRT", true)[0].Text = delay;
                    ((Button)options.Controls.Find("btnOK", true)[0]).PerformClick();
                    // PerformClick returns once every dialog it opened is closed; a visible
                    // Options then means OK did not close it, and closing it here lets
                    // Application.Run return.
                    if (options.Visible)
                    {
                        shown.Add("Options still open");
                        options.Close();
                    }
                };
                timer.Start();
                Application.Run(options);
                timer.Dispose();
            });
            ui.IsBackground = true;
            // Must be set before Start; WinForms needs a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // shown is read only after Join, when the UI thread has finished writing it.
            Assert.True(ui.Join(30000), "the Options dialog did not close");
            return shown;
        }
    }
}
