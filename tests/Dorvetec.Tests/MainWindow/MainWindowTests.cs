extern alias DorvetecApp;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.EditHelpers;
using DorvetecApp::App.Editors;
using DorvetecApp::App.FunctionBases;
using DorvetecApp::App.Resources;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Subdermal;
using DorvetecApp::Engine;
using DorvetecApp::Timeline;
using Xunit;

namespace Dorvetec.Tests.MainWindow
{
    public class MainWindowTests
    {
        // The one STA thread the windows run on, as the program runs them all on its one UI thread: Mono's
        // WinForms hands what is posted back to a window (a worker's completion) to the thread that made
        // the process's first control.
        static readonly BlockingCollection<Action> windowThreadWork = new BlockingCollection<Action>();

        static MainWindowTests()
        {
            var thread = new Thread(() =>
            {
                foreach (Action work in windowThreadWork.GetConsumingEnumerable())
                    work();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs the action on the windows' STA thread and hands on what it throws.
        /// </summary>
        internal static void OnWindowThread(Action action)
        {
            Exception error = null;
            // What the window's message handling throws is reported here, as Main reports it.
            ThreadExceptionEventHandler report = (sender, e) => error = error ?? e.Exception;
            using (var done = new ManualResetEventSlim())
            {
                windowThreadWork.Add(() =>
                {
                    Application.ThreadException += report;
                    try { action(); }
                    catch (Exception e) { error = error ?? e; }
                    finally { Application.ThreadException -= report; done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                throw new Exception("On the window's thread", error);
        }

        /// <summary>
        /// Does what Main does: the settings and the licence gate, which refuses here; then what
        /// Main does past the gate, up to the main window it creates.
        /// </summary>
        internal static DorvetecDesign CreateMainWindow(string folder)
        {
            var startupContext = new StartupContext();
            var logger = new FileLogger(Path.Combine(folder, "DorvetecLog.txt"));
            var context = new ModelContext();
            ReleaseOptions.Create(context).SetMaxCount(Thread.CurrentThread.ManagedThreadId);
            ExportSettings settings = ExportSettings.GetInstance(context);
            settings.SetInitialized(true);
            settings.DatedItem = new RegistryDateStore();
            var configCallback = new Action<ExportSettings>(startupContext.Configure);
            FontScaling.SetScaleFactor((float)Settings.Default.FontScalePercent / 100f);
            Assert.False(LicenseStartup.TryStart(context, configCallback, out _, out _));

            NativeLoader.EnsureCrtOnPath();
            Application.EnableVisualStyles();
            DevExpress.Utils.DeserializationSettings.RegisterTrustedClass(typeof(DorvetecApp::Dorvetec.Containers.TableInnerJoinView));
            ConstructorInfo constructor = typeof(DorvetecDesign).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null,
                new[] { typeof(FileLogger), typeof(ModelContext), typeof(Action<ExportSettings>) }, null);
            return (DorvetecDesign)constructor.Invoke(new object[] { logger, context, configCallback });
        }

        internal static T Field<T>(DorvetecDesign window, string name) =>
            (T)typeof(DorvetecDesign).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);

        /// <summary>
        /// Shows the main window, hands it to the job, and closes it through its Exit item.
        /// </summary>
        static void WithMainWindow(Action<DorvetecDesign> job)
        {
            string folder = Path.Combine(Path.GetTempPath(), "MainWindow-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                OnWindowThread(() =>
                {
                    using (DorvetecDesign window = CreateMainWindow(folder))
                    {
                        window.Show();
                        Application.DoEvents();
                        Assert.True(window.Visible);
                        job(window);
                        Field<BackstageViewButtonItem>(window, "backstageViewButtonItem7").PerformClick();
                        Application.DoEvents();
                        Assert.True(window.IsDisposed);
                    }
                });
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void The_main_window_shows_makes_a_new_project_through_its_command_and_closes()
        {
            WithMainWindow(window =>
            {
                ProjectController controller = Field<ProjectController>(window, "sessionManager");
                object before = controller.GetProjectContext().Document;

                // The New item stays off without a licence; the command it is bound to runs as the
                // controller runs a command.
                var newItem = Field<BackstageViewButtonItem>(window, "backstageViewButtonItem1");
                Assert.False(newItem.Enabled);
                controller.RunCommand(Field<CommandBinder>(window, "commandExtender").GetCommand(newItem));
                Application.DoEvents();

                Assert.NotNull(controller.GetProjectContext().Document);
                Assert.NotSame(before, controller.GetProjectContext().Document);
            });
        }

        [Fact]
        public void The_ribbon_pages_items_run_their_commands_and_show_their_state()
        {
            WithMainWindow(window =>
            {
                CommandManager manager = Field<ProjectController>(window, "sessionManager").GetCommandDispatcher();
                var binder = Field<CommandBinder>(window, "commandExtender");
                var ribbon = Field<RibbonControl>(window, "ribbonControl");
                var ran = new List<DorvetecCommand>();
                foreach (RibbonPage page in ribbon.PageCategories.Cast<RibbonPageCategory>().SelectMany(category => category.Pages.Cast<RibbonPage>()))
                {
                    List<BarItem> items = page.Groups.Cast<RibbonPageGroup>().SelectMany(group => group.ItemLinks.Cast<BarItemLink>())
                        .Select(link => link.Item).Where(item => binder.GetCommand(item) != default(DorvetecCommand)).ToList();
                    // Each item shows its command's state; without a licence most are off.
                    foreach (BarItem item in items)
                        Assert.Equal(manager.GetCommands()[binder.GetCommand(item)].IsEnabled(), item.Enabled);
                    BarItem runnable = items.FirstOrDefault(item => item.Enabled);
                    if (runnable == null)
                        continue;
                    DorvetecCommand command = binder.GetCommand(runnable);
                    Assert.NotEqual(command, manager.GetActiveCommand());
                    runnable.PerformClick();
                    Application.DoEvents();
                    Assert.Equal(command, manager.GetActiveCommand());
                    ran.Add(command);
                }
                Assert.Contains(DorvetecCommand.ViewAll3DObjects, ran);
            });
        }

        [Fact]
        public void The_quick_access_toolbar_holds_the_items_of_the_commands_its_setting_names_in_order()
        {
            string saved = Settings.Default.QuickAccessToolbarItems;
            // Names that are no command, or whose command no ribbon item runs, are passed over.
            Settings.Default.QuickAccessToolbarItems = "Redo,NoSuchCommand,Undo,Stop,SaveProject";
            try
            {
                WithMainWindow(window =>
                {
                    var binder = Field<CommandBinder>(window, "commandExtender");
                    DorvetecCommand[] shown = Field<RibbonControl>(window, "ribbonControl").Toolbar.ItemLinks.Cast<BarItemLink>()
                        .Select(link => binder.GetCommand(link.Item)).ToArray();

                    Assert.Equal(new[] { DorvetecCommand.Redo, DorvetecCommand.Undo, DorvetecCommand.SaveProject }, shown);
                });
            }
            finally
            {
                Settings.Default.QuickAccessToolbarItems = saved;
            }
        }
    }
}
