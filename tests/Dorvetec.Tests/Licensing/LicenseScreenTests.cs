extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using DoWorkEventArgs = System.ComponentModel.DoWorkEventArgs;
using RunWorkerCompletedEventArgs = System.ComponentModel.RunWorkerCompletedEventArgs;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorvetecApp::App.Interop;
using DorvetecApp::App.ResourceLocations;
using DorvetecApp::Timeline;
using Dorvetec.Tests.MainWindow;
using Xunit;

namespace Dorvetec.Tests.Licensing
{
    public class LicenseScreenTests
    {
        static void Invoke(LicenseManagementForm screen, string handler, EventArgs e) =>
            typeof(LicenseManagementForm).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(screen, new object[] { screen, e });

        // The main window shown (its notices going to a list, as a run-and-exit start sends them to
        // the console), handed to the job on the windows' thread with a licence manager, which refuses.
        static void WithMainWindow(Action<DorvetecApp::Dorvetec.DorvetecDesign, List<string>, LicenseManager> job)
        {
            string folder = Path.Combine(Path.GetTempPath(), "LicenseScreen-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                MainWindowTests.OnWindowThread(() =>
                {
                    using (var window = MainWindowTests.CreateMainWindow(folder))
                    {
                        window.Show();
                        Application.DoEvents();
                        var notices = new List<string>();
                        MainWindowTests.Field<ServiceHost>(window, "hostServices").SuppressInteractiveNotifications(notices.Add);
                        job(window, notices, new LicenseManager("dorvetec", null, null, new ActivationResults(), "1.0"));
                    }
                });
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void The_manage_licenses_command_opens_the_licence_screen_over_the_licence_manager_which_shows_no_licence()
        {
            WithMainWindow((window, notices, manager) =>
            {
                // The manager the gate would hand over on a grant; refusing, it lets no capability on.
                var controller = MainWindowTests.Field<DorvetecApp::Commands.ProjectController>(window, "sessionManager");
                controller.GetEngine().SetLicense(manager);
                string status = null;
                using (var closer = new Timer { Interval = 50 })
                {
                    closer.Tick += (sender, e) =>
                    {
                        foreach (LicenseManagementForm screen in Application.OpenForms.OfType<LicenseManagementForm>().ToList())
                        {
                            status = ((Control)typeof(LicenseManagementForm).GetField("LicenseStatusTextEdit", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen)).Text;
                            screen.Close();
                        }
                    };
                    closer.Start();
                    controller.RunCommand(DorvetecApp::Dorvetec.Subdermal.DorvetecCommand.ManageLicenses);
                }
                Assert.Equal(LicenseMessages.GetUnlicensedMessage(), status);
                Assert.False(controller.GetEngine().IsLicenseValid());
            });
        }

        [Fact]
        public void The_licence_screen_given_a_key_shows_the_refusal_the_licence_manager_reports()
        {
            const string key = "1234-5678-9012-3456";
            WithMainWindow((window, notices, manager) =>
            {
                Assert.False(manager.Authenticate(key, out _, out string refusal));
                using (var screen = new LicenseManagementForm(manager, key))
                {
                    screen.Show(window);
                    Application.DoEvents();
                    // Past the confirmation box: the activation the screen's worker runs, then its completion on
                    // the window's thread, as the worker hands it back.
                    var work = new DoWorkEventArgs(key);
                    Invoke(screen, "authenticateThread_DoWork", work);
                    Invoke(screen, "authenticateThread_RunWorkerCompleted", new RunWorkerCompletedEventArgs(work.Result, null, false));
                }
                Assert.Single(notices);
                Assert.Contains(refusal, notices[0]);
                Assert.False(manager.HasLicense);
            });
        }
    }
}
