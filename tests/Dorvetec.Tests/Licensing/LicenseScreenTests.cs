extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using DoWorkEventArgs = System.ComponentModel.DoWorkEventArgs;
using RunWorkerCompletedEventArgs = System.ComponentModel.RunWorkerCompletedEventArgs;
using System.IO;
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

        [Fact]
        public void The_licence_screen_given_a_key_shows_the_refusal_the_licence_manager_reports()
        {
            const string key = "1234-5678-9012-3456";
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
                        // The window's notices go to a list, as a run-and-exit start sends them to the console.
                        var notices = new List<string>();
                        MainWindowTests.Field<ServiceHost>(window, "hostServices").SuppressInteractiveNotifications(notices.Add);

                        var manager = new LicenseManager("dorvetec", null, null, new ActivationResults(), "1.0");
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
                    }
                });
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
