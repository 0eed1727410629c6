/*
 * Runs the main designer window's ribbon, dock panels and startup. On load it hides the tool
 * panels and reads the command line. It can then write per-runner project statistics, or run every
 * model in batch mode, and exit. Otherwise it restores window, tool layout, navigation pane and
 * quick access toolbar from settings, sets up the recent-file lists, and on shown starts
 * background resource loaders. Dock panel changes are batched through counters that one posted
 * pass applies. The ribbon page follows the active view: deferred views are unwrapped, a page is
 * looked up (a remembered page per control first, then a mapping by type) and applied later with
 * one retry.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraNavBar;
using DevExpress.XtraVerticalGrid;
using Dorvetec.Subdermal;
using App.Resources;
using AutoCompleteUi;
using App.Views;
using Engine;
using App.Bindings;
using App.ListViews;
using App.ViewStates;
using Csv;
using App.ResourceLocations;
using App.Grid.TimeEditors;
using App.Commands.Tables;
using App.Experimentation;
using App.Drawing;
using App.Containers;
using App.Caching;
using App.Elements2;
using App.Dashboards;
using App.Editors;
using Commands;
using App.ResourceLogs;
using App.ChartHosting;
using Timeline;
using AddInRegistry;
using Core2;
using CommandLineArgs = Helpers.CommandLineArgs;
using ResourceGanttView = App.Experimentation.ResourceGanttView;
using FacilityView = App.Dashboards.FacilityView;
using TokensView = App.Editors.TokensView;
using TableView = Timeline.TableView;
using TargetResultsView = Timeline.TargetResultsView;

namespace Dorvetec
{
   public partial class DorvetecDesign : RibbonForm, IMessageFilter
   {
      /// <summary>
      /// Pushes the current scaled font and the skin's text and status colors to menus, ribbon
      /// static items and the notification bar. The palette item shows only when the active skin
      /// defines at least one custom SVG palette and is hidden otherwise.
      /// </summary>
      private void RefreshAppearance(object sender, EventArgs e)
      {
         BarAndDockingController.Default.AppearancesBar.MainMenu.Font = FontScaling.GetFont();
         BarAndDockingController.Default.AppearancesBar.SubMenu.Menu.Font = FontScaling.GetFont();
         Color controlText = SkinColors.GetControlTextColor();
         Color information = SkinColors.GetInformationColor();
         Color question = SkinColors.GetQuestionColor();
         Color warning = SkinColors.GetWarningColor();
         Color critical = SkinColors.GetCriticalColor();
         Color highlight = SkinColors.GetHighlightColor();
         RibbonStaticItemBinding.SetColors(controlText, information, question, warning, critical);
         notificationBar.SetColors(controlText, information, question, warning, critical, highlight);
         bool hasCustomPalettes = SkinColors.GetSkin().CustomSvgPalettes.Count > 0;
         svgPaletteItem.Visibility = hasCustomPalettes ? BarItemVisibility.Always : BarItemVisibility.Never;
      }

      private void HandleBackstageShown(object sender, DevExpress.XtraBars.Ribbon.BackstageViewItemEventArgs e)
      {
         CollapseApplicationButton();
      }

      private void CollapseApplicationButton()
      {
         ribbonControl.HideApplicationButtonContentControl();
         // DoEvents processes pending window messages, so the backstage content is hidden and
         // repainted before the handler returns.
         Application.DoEvents();
      }

      // Checks that the My Documents folder can be written to.
      private string GetDocumentsFolderPath() => DirectoryWriteCheck.GetWriteError(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));

      /// <summary>
      /// Creates a uniquely named temp directory, write-checks it, then deletes it. Returns true
      /// only when the write check gives null and the delete succeeds. On failure, message holds
      /// the write error or an exception message prefixed "[DELETE]" or "[EXCEPTION]". path keeps
      /// the directory name even after the directory is gone.
      /// </summary>
      private bool RunSanityCheck(out string message, out string path)
      {
         message = null;
         path = null;
         try
         {
            path = global::App.OwnerGantt.TempFolder.Default.CreateUniqueDirectory(@"sanitycheck-");
            message = DirectoryWriteCheck.GetWriteError(path);
            try
            {
               if (path != null)
                  Directory.Delete(path, true);
            }
            catch (Exception e)
            {
               // A failed delete replaces any write-check message, so the caller sees the delete
               // error.
               message = "[DELETE] " + e.Message;
               return false;
            }
            return message == null;
         }
         catch (Exception e)
         {
            message = "[EXCEPTION] " + e.Message;
            return false;
         }
         finally
         {
            // Second cleanup on every exit path, such as after the write check threw or the first
            // delete failed. Its own errors are swallowed so they cannot replace the value already
            // being returned.
            try
            {
               if (path != null && Directory.Exists(path))
                  Directory.Delete(path, true);
            }
            catch
            {
            }
         }
      }

      // This may be called many times in one cycle, so keep it light
      private void QueueDockRefresh()
      {
         // Only the first request posts a BeginInvoke, and later calls return on the flag. Many
         // visibility requests in one cycle therefore collapse into a single ApplyDockPanelStates
         // pass on the UI message loop.
         if (dockRefreshQueued)
            return;
         BeginInvoke((MethodInvoker)this.ApplyDockPanelStates);
         dockRefreshQueued = true;
      }

      private void ApplyDockPanelStates()
      {
         // The flag is cleared before any panel changes, so requests raised while panels show or
         // hide queue a fresh pass instead of being dropped.
         dockRefreshQueued = false;
         ApplyDockPanelState(statusPanel, ref traceViewRefs, false);
         // chartViewVisible only decides whether the chart panel also becomes the active dock
         // panel when its counter says show.
         ApplyDockPanelState(chartViewPanel, ref chartViewRefs, false, chartViewVisible);
         ApplyDockPanelState(errorPanel, ref messagePanelRefs, false);
         // While propertyGridHidden is true, the output panel is hidden whatever its counter
         // holds.
         ApplyDockPanelState(outputPanel, ref propertyGridRefs, propertyGridHidden);
         ApplyDockPanelState(breakpointPanel, ref toolboxPanelRefs, false);
         ApplyDockPanelState(progressPanel, ref propertyPanelRefs, false);
         ApplyDockPanelState(propertiesPanel, ref objectTreeRefs, false);
         ApplyDockPanelState(standardLibraryPanel, ref documentViewRefs, false);
         ApplyDockPanelState(navigatorPanel, ref statusProgressRefs, false);
      }

      /// <summary>
      /// show is a pending request counter: positive shows, negative hides, zero leaves the panel
      /// alone unless bForceHide. It is reset to 0 so each request is applied once. Example: show =
      /// 2 makes the panel visible, activates it if bActivate, and leaves 0. show = -1 calls
      /// Hide(). show = 3 with bForceHide hides it. Exceptions are logged when a session manager
      /// exists and are otherwise dropped, so one failing panel does not stop the rest of the pass.
      /// </summary>
      private void ApplyDockPanelState(DockPanel panel, ref int show, bool bForceHide, bool bActivate = false)
      {
         if (show != 0 || bForceHide)
         {
            bool showIt = show > 0;
            if (bForceHide)
               showIt = false;
            show = 0;
            try
            {
               if (showIt)
               {
                  panel.Visibility = DockVisibility.Visible;
                  if (bActivate)
                     dockManager.ActivePanel = panel;
               }
               else
                  panel.Hide();
            }
            catch (Exception e)
            {
               if (sessionManager != null)
                  sessionManager.LogException(e);
            }
         }
      }

      /// <summary>
      /// Runs before a ribbon shortcut executes. Setting e.Cancel stops the ribbon command, so the
      /// keystroke stays with the focused control. The innermost focused control and the editing
      /// parent from ServiceHost are both checked, because a grid cell editor may not be on the
      /// ActiveControl chain.
      /// </summary>
      private void HandleShortcutItemClick(object sender, ShortcutItemClickEventArgs e)
      {
         // Modeless dialogs often do not have their contained controls as "ActiveControl", so we find the one with input focus
         var ctl = ActiveControl;
         // Descends through nested container controls and stops at the first non-container or
         // null.
         while (ctl is ContainerControl cc)
            ctl = cc.ActiveControl;

         // Get Parent for one-off cases like cell editors in grids.
         Control parentCtl = App.ResourceLocations.ServiceHost.GetEditingParent();

         // Shortcuts are left to text editing controls
         e.Cancel = IsTextEditingControl(ctl) || IsTextEditingControl(parentCtl);

         // Copy, paste and cut inside a grid or property grid editor are left to that editor
         if (e.Shortcut.Key == (Keys.Control | Keys.C) || e.Shortcut.Key == (Keys.Control | Keys.V) || e.Shortcut.Key == (Keys.Control | Keys.X))
         {
            // Ctrl+C, Ctrl+V and Ctrl+X are cancelled whenever either control sits under a banded
            // grid host, grid or property grid, even when it is not a text box, so the grid
            // handles the clipboard itself.
            if (HasGridOrPropertyParent(ctl) || HasGridOrPropertyParent(parentCtl))
            {
               e.Cancel = true;
               return;
            }
         }

         // Commit any pending grid edit before the command runs.
         CloseHostEditor(ctl);
         // Reached even when e.Cancel was set for a text editor, so a pending grid edit is
         // committed either way. The parent is closed only when it differs from ctl, so one host
         // is not closed twice.
         if (parentCtl != null && parentCtl != ctl)
            CloseHostEditor(parentCtl);
      }

      /// <summary>
      /// Null gives false. Any TextBoxBase counts. A ListView counts only while its in-place label
      /// editor has focus: the focused native window's class name is read into a 100-character
      /// buffer and compared with "Edit". A GetClassName result of 0 counts as no editor.
      /// </summary>
      private bool IsTextEditingControl(Control ctl)
      {
         if (ctl != null)
         {
            if (ctl is TextBoxBase)
               return true;
            if (ctl is ListView)
            {
               nint handle = App.ResourceLocations.ServiceHost.GetFocusedWindowHandle();
               if (handle != IntPtr.Zero)
               {
                  var className = new StringBuilder(100);
                  if (GetClassName(handle, className, className.Capacity) != 0 && NameComparer.AreEqual(className.ToString(), "Edit"))
                     return true;
               }
            }
         }
         return false;
      }

      /// <summary>
      /// Uses the same focus search as HandleShortcutItemClick but only commits pending grid or
      /// property grid edits, cancelling nothing.
      /// </summary>
      private void CommitActiveEditor(object sender, ItemClickEventArgs e)
      {
         // Modeless dialogs often do not have their contained controls as "ActiveControl", so we find the one with input focus
         var ctl = ActiveControl;
         while (ctl is ContainerControl cc)
            ctl = cc.ActiveControl;
         Control parentCtl = App.ResourceLocations.ServiceHost.GetEditingParent();
         CloseHostEditor(ctl);
         if (parentCtl != null && parentCtl != ctl)
            CloseHostEditor(parentCtl);
      }

      private bool HasGridOrPropertyParent(Control ctl)
      {
         return FindEditorHost(ctl) != null;
      }

      /// <summary>
      /// Walks up the parent chain (ctl itself is never tested) and returns the first banded grid
      /// host, standalone grid or property grid. A GridControl whose parent is a BandedGridHost is
      /// skipped, so the host is returned instead. Example: TextBox in GridControl in
      /// BandedGridHost: the first step skips the grid, and the next step, starting from the grid,
      /// returns the host. Returns null for null input or when no such ancestor exists.
      /// </summary>
      private object FindEditorHost(Control ctl)
      {
         while (ctl != null)
         {
            if (ctl.Parent is BandedGridHost)
               return ctl.Parent;
            if (ctl.Parent is GridControl && ((ctl.Parent.Parent is BandedGridHost) == false))
               return ctl.Parent;
            if (ctl.Parent is PropertyGridControl)
               return ctl.Parent;
            ctl = ctl.Parent;
         }
         return null;
      }

      /// <summary>
      /// Chooses the commit by host kind. A banded host finishes its own editing. A grid closes its
      /// focused view's editor, then UpdateCurrentRow saves the edited row to the data source. A
      /// property grid closes its editor. Does nothing when no host is found.
      /// </summary>
      private void CloseHostEditor(Control ctl)
      {
         var editControl = FindEditorHost(ctl);
         if (editControl != null)
         {
            var gridHost = editControl as BandedGridHost;
            if (gridHost != null)
               gridHost.FinishEditing();
            else
            {
               var asGridControl = editControl as GridControl;
               if (asGridControl != null)
               {
                  BaseView focusedView = asGridControl.FocusedView;
                  if (focusedView != null)
                  {
                     focusedView.CloseEditor();
                     focusedView.UpdateCurrentRow();
                  }
               }
               else
               {
                  var asPropertyGridControl = editControl as PropertyGridControl;
                  if (asPropertyGridControl != null)
                  {
                     asPropertyGridControl.CloseEditor();
                  }
               }
            }
         }
      }

      /// <summary>
      /// Default item list used by ResetQuickAccessToolbar: RunningToolbarItems in planning mode,
      /// PausedRunToolbarItems otherwise.
      /// </summary>
      private string GetQuickAccessItemsSetting()
      {
         if (!sessionManager.GetEngine().IsPlanningMode())
            return PausedRunToolbarItems;
         return RunningToolbarItems;
      }

      private void LoadQuickAccessToolbar()
      {
         // In planning mode the fixed RunningToolbarItems list replaces the user's saved list. The
         // saved location applies in both modes.
         string items = sessionManager.GetEngine().IsPlanningMode() ? RunningToolbarItems : Settings.Default.QuickAccessToolbarItems;
         ApplyQuickAccessToolbar(items, Settings.Default.QuickAccessToolbarLocation);
      }

      /// <summary>
      /// items is a comma-separated list of command names. location "Below" (compared through
      /// NameComparer) puts the toolbar below the ribbon; any other value, including empty or null,
      /// puts it above.
      /// </summary>
      private void ApplyQuickAccessToolbar(string items, string location)
      {
         // This must always be set, otherwise we can't go down to the toolbar after the user has
         // already set it to go up.
         ribbonControl.ToolbarLocation = NameComparer.AreEqual(location, "Below") ? RibbonQuickAccessToolbarLocation.Below : RibbonQuickAccessToolbarLocation.Above;

         if (string.IsNullOrWhiteSpace(items))
            return;

         var foundItemsMapping = new List<BarBaseButtonItem>();
         // Each entry is trimmed and parsed as a DorvetecCommand. Unparsable entries and the
         // enum's default value are skipped. For each command only the first ribbon item whose
         // extender command matches is taken. Example: "A, Bogus, B" with A and B valid gives A's
         // item then B's. A command listed twice adds its item twice.
         foreach (var stringValue in items.Split(',').Select(i => i.Trim()))
         {
            // Only valid, non-empty command values count.
            if (Enum.TryParse(stringValue, out DorvetecCommand command) && command != default(DorvetecCommand))
            {
               foreach (BarBaseButtonItem item in ribbonControl.Items.OfType<BarBaseButtonItem>())
               {
                  if (commandExtender.GetCommand(item) == command)
                  {
                     foundItemsMapping.Add(item);
                     break;
                  }
               }
            }
         }
         // Links are replaced only when at least one item resolved, so a list with no valid
         // commands leaves the current toolbar unchanged. Otherwise the toolbar is cleared and
         // refilled in list order.
         if (foundItemsMapping.Count > 0)
         {
            // Don't populate if the client tries to set none.
            ribbonControl.Toolbar.ItemLinks.Clear();
            foreach (var item in foundItemsMapping)
               ribbonControl.Toolbar.ItemLinks.Add(item);
         }
      }

      /// <summary>
      /// Applies the default list with the above-ribbon location, then saves both to settings so
      /// later loads start from the defaults. Any exception, including one from Save, is logged
      /// when a session manager exists and is otherwise ignored.
      /// </summary>
      private void ResetQuickAccessToolbar()
      {
         try
         {
            var items = GetQuickAccessItemsSetting();
            ApplyQuickAccessToolbar(items, string.Empty); // An empty location puts the toolbar above the ribbon.

            Settings.Default.QuickAccessToolbarItems = items;
            Settings.Default.QuickAccessToolbarLocation = string.Empty;
            Settings.Default.Save();
         }
         catch (Exception e)
         {
            sessionManager?.WriteLog(@"Exception when trying to restore default Quick Access Toolbar settings.");
            sessionManager?.LogException(e);
         }
      }

      /// <summary>
      /// Runs each time the quick access toolbar customize menu opens; it does nothing when the
      /// menu has no link collection. The restore button is created once and added to the ribbon's
      /// Items so it can be linked. Its clicks go to OnItemClicked. A link, with a separator before
      /// it, is added only when IsDefaultLink matches none, so reopening the menu does not
      /// duplicate it.
      /// </summary>
      private void AddRestoreDefaultQatItem(object sender, CustomizeQatMenuEventArgs e)
      {
         if (e.ItemLinks == null)
            return;

         if (defaultButton == null)
         {
            defaultButton = new BarButtonItem()
            {
               Caption = ImageResources.QuickAccessToolbarRestoreDefaultCaption(),
               Name = @"_restoreDefaultQuickAccessToolbarButton"
            };
            defaultButton.ItemClick += this.OnItemClicked;
            ribbonControl.Items.Add(defaultButton);
         }
         if (!e.ItemLinks.OfType<BarItemLink>().Any(IsDefaultLink))
            e.ItemLinks.Add(defaultButton).BeginGroup = true;
      }

      protected override void OnLoad(EventArgs e)
      {
         // All tool panels start hidden before base.OnLoad. Later dock-state passes show the ones
         // that have positive counters.
         statusPanel.Visibility = DockVisibility.Hidden;
         outputPanel.Visibility = DockVisibility.Hidden;
         breakpointPanel.Visibility = DockVisibility.Hidden;
         chartViewPanel.Visibility = DockVisibility.Hidden;
         errorPanel.Visibility = DockVisibility.Hidden;
         progressPanel.Visibility = DockVisibility.Hidden;
         propertiesPanel.Visibility = DockVisibility.Hidden;
         standardLibraryPanel.Visibility = DockVisibility.Hidden;
         navigatorPanel.Visibility = DockVisibility.Hidden;
         base.OnLoad(e);

         // Element 0 is the program path and is skipped. commandLineFile becomes the first
         // argument that names an existing file. runAndExit survives only if such a file was
         // found. openInNewWindow skips restoring saved window state, layout and toolbar. With no
         // arguments beyond the program path, all of these keep their prior values.
         string[] commandLine = Environment.GetCommandLineArgs();
         bool openInNewWindow = false;
         if (commandLine.Length >= 2)
         {
            IEnumerable<string> args = SequenceHelper.FromIndex(commandLine, 1);
            commandLineFile = args.FirstOrDefault(path => File.Exists(path));
            initialized = args.Any(HasShowDocumentationFlag);
            runAndExit = runAndExit && commandLineFile != null;
            openInNewWindow = args.Any(HasNewWindowFlag);
         }

         string statisticsFile = CommandLineArgs.GetValue("-count-the-things");
         // Statistics mode appends one CSV-style line per runner (file, runner, process steps,
         // elements, resource logic items, table items) and exits with code 0 before any window state is restored, even if
         // opening failed.
         if (statisticsFile != null && commandLineFile != null)
         {
            // The writer appends, creating the file if missing, and each line joins six values
            // with ", ". The using block ends before Environment.Exit(0), so the lines are flushed
            // first.
            using (var writer = new StreamWriter(statisticsFile, true))
            {
               if (sessionManager.TryOpenProject(commandLineFile))
               {
                  foreach (ExperimentRunner runner in sessionManager.GetProjectContext().GetProject().Runners)
                  {
                     RuleStats stats = runner.GetFacilityModel().GetDataView();
                     string[] values = new string[] { sessionManager.GetProjectContext().GetFileName(), runner.Name, stats.Cpr.ToString(), stats.CpS.ToString(), stats.Cps.ToString(), stats.CpT.ToString() };
                     writer.WriteLine(string.Join(", ", values));
                  }
               }
               else
                  writer.WriteLine("Failed to open " + commandLineFile);
            }
            Environment.Exit(0);
         }

         if (!openInNewWindow)
         {
            // The saved position and size are used only if ScreenBounds.IsVisible accepts them;
            // otherwise the default start position stays.
            Point location = Settings.Default.MainWindowPosition;
            Size size = Settings.Default.MainWindowSize;
            if (ScreenBounds.IsVisible(location, size))
            {
               StartPosition = FormStartPosition.Manual;
               Location = location;
               Size = size;
            }
            string setting = Settings.Default.MainWindowState;
            // Window state is not restored in run-and-exit mode. Any saved value other than
            // "Maximized" gives Normal.
            if (!runAndExit)
            {
               FormWindowState state = NameComparer.AreEqual(setting, "Maximized") ? FormWindowState.Maximized : FormWindowState.Normal;
               if (WindowState != state)
                  WindowState = state;
            }
            ribbonControl.Minimized = Settings.Default.RibbonMinimized;
            // Captured before the saved layout is restored, so it holds the designer's default
            // tool window layout. The saved layout is applied only when the restore setting is on
            // and the stored string is not blank.
            defaultToolWindowLayout = CaptureToolWindowLayout();
            if (Settings.Default.RestoreDockingWindowLocations)
            {
               setting = Settings.Default.MainToolWindowLayout;
               if (!string.IsNullOrWhiteSpace(setting))
                  RestoreToolWindowLayout(setting);
            }
            setting = Settings.Default.NavigationPaneState;
            navBar.OptionsNavPane.NavPaneState = NameComparer.AreEqual(setting, "Collapsed") ? NavPaneState.Collapsed : NavPaneState.Expanded;
            ribbonControl.CustomizeQatMenu += this.AddRestoreDefaultQatItem;
            // Ribbon customization is enabled only when the engine's process state is Cancelled.
            if (sessionManager.GetEngine().GetProcessState() == ProcessState.Cancelled)
               ribbonControl.AllowCustomization = true;
            LoadQuickAccessToolbar();
         }

         // Skip is used during load; OnShown later calls the same method with Replace.
         sessionManager.HandleViewAction(ProjectController.ImportMode.Skip);
         var modelFolders = new List<string>();
         modelFolders.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DorvetecModels"));
         if (hostServices.FolderExists(FileFilterKind.Option4))
            modelFolders.Add(hostServices.GetExamplesFolder());
         if (hostServices.FolderExists(FileFilterKind.Option9))
            modelFolders.Add(hostServices.GetSampleModelsFolder());
         // Reversal puts later-added folders first. With all three present the order is sample
         // models, examples, then Documents\DorvetecModels.
         modelFolders.Reverse();

         // Missing settings collections are created so each RecentFileList receives a non-null
         // list. Both lists share the model folders. Each list has its own open handler, and host
         // file-open requests go to OpenModelFile.
         if (Settings.Default.RecentlyLoadedProjects == null)
            Settings.Default.RecentlyLoadedProjects = new StringCollection();
         modelLoader = new RecentFileList(null, recentItemsPanel.RecentFilesControl, Settings.Default.RecentlyLoadedProjects, ButtonIconCatalog.ButtonIcon3, ButtonIconCatalog.ButtonIcon4, ButtonIconCatalog.ButtonIcon1, false, true, modelFolders);
         modelLoader.LoadRecentFiles();
         if (Settings.Default.RecentlyLoadedFromPlaces == null)
            Settings.Default.RecentlyLoadedFromPlaces = new StringCollection();
         modelFolderLoader = new RecentFileList(null, recentItemsPanel.RecentFoldersControl, Settings.Default.RecentlyLoadedFromPlaces, ButtonIconCatalog.ButtonIcon3, ButtonIconCatalog.ButtonIcon4, ButtonIconCatalog.ButtonIcon2, true, false, modelFolders);
         modelFolderLoader.LoadRecentFiles();
         hostServices.GetFileOpenRequests().Subscribe(OpenModelFile);
         modelLoader.AddFileOpenedHandler(OpenRecentProject);
         modelFolderLoader.AddFileOpenedHandler(OpenRecentFolder);

         FloatingPointControl.SetPrecision();
         WindowLayout.SetWindowSize(Settings.Default.AutoCompleteFormSize);
         WindowLayout.SetRestoredSize(Settings.Default.ExpressionEditorUnpinnedSize);
         WindowLayout.SetLocation(Settings.Default.ExpressionEditorUnpinnedWindowLocation);
         WindowLayout.SetMaximized(Settings.Default.ExpressionEditorPinnedState);

         // The provider is only a local. Scope is assigned before each ScopeAllowed = false,
         // stepping through objects, properties and methods in turn.
         var autoComplete = new AutoCompleteProvider(null, sessionManager);
         autoComplete.Scope = AutoCompleteProvider.CompletionScope.Objects;
         autoComplete.ScopeAllowed = false;
         autoComplete.Scope = AutoCompleteProvider.CompletionScope.Properties;
         autoComplete.ScopeAllowed = false;
         autoComplete.Scope = AutoCompleteProvider.CompletionScope.Methods;
         autoComplete.ScopeAllowed = false;
         loadCompleted = true;

         // Batch mode needs both run-and-exit and batch runs enabled in export settings. The
         // report-warnings flag is on only for the value "true" (via NameComparer). Interactive
         // notifications are redirected to console output. Exit codes: 0 when all runs succeed, -1
         // when RunAllRuns reports failure, -2 when the project cannot be opened.
         if (runAndExit && ExportSettings.From(sessionManager.GetServices()).IsBatchRunEnabled())
         {
            string value = CommandLineArgs.GetValue("-report-warnings-as-runtime-errors");
            bool reportWarningsAsErrors = value != null && NameComparer.AreEqual(value, "true");
            sessionManager.GetHostWindow().SuppressInteractiveNotifications(WriteConsoleLine);
            if (sessionManager.TryOpenProject(commandLineFile))
            {
               Console.WriteLine("Running all runnable models in " + commandLineFile);
               bool succeeded = sessionManager.RunAllRuns(WriteConsoleError, reportWarningsAsErrors);
               Console.WriteLine("Exiting with code {0}", succeeded ? 0 : -1);
               Environment.Exit(succeeded ? 0 : -1);
               return;
            }
            Console.WriteLine("Failed to open " + commandLineFile);
            Console.WriteLine("Exiting with code {0}", -2);
            Environment.Exit(-2);
         }
      }

      /// <summary>
      /// Each non-null loader runs LoadAll on the thread pool with the shared cancellation token,
      /// and its task is kept in pendingTasks. Null loaders are skipped without error.
      /// </summary>
      private void StartLocationTasks(CancellationToken token, params CompositeResourceLoader[] locations)
      {
         foreach (var location in locations)
         {
            if (location != null)
            {
               Task task = Task.Run(() => { location.LoadAll(token); });
               pendingTasks.Add(task);
            }
         }
      }

      protected override void OnShown(EventArgs e)
      {
         base.OnShown(e);
         // In run-and-exit mode nothing below runs: no background loaders, no splash close and no
         // view import.
         if (runAndExit)
            return;
         StartLocationTasks(cancellationTokenSource.Token, hostServices.GetSymbolLoader(), hostServices.GetTextureLoader(), hostServices.GetSkyBoxLoader(), hostServices.GetLibraryLoader());
         CloseSplash();
         if (sessionManager != null)
            sessionManager.HandleViewAction(ProjectController.ImportMode.Replace);
         Update();
         // The saved comment height is clamped up to at least 30; for example a saved 12 becomes
         // 30. InitializeAfterShownAsync is started without being awaited.
         propertyGridView.CommentHeight = Math.Max(30, Settings.Default.PropertyGridCommentHeight);
         InitializeAfterShownAsync();
      }

      protected override void OnSizeChanged(EventArgs e)
      {
         base.OnSizeChanged(e);
         // messageHub may be null until it is created elsewhere, so resizes before then are
         // ignored.
         if (messageHub != null)
            messageHub.RefreshLayout();
      }

      protected override void OnDragEnter(DragEventArgs e)
      {
         // Only file drops are accepted, with scroll, copy or move effects. base.OnDragEnter runs
         // after the effect is set, so DragEnter handlers see it.
         if (e.Data.GetDataPresent(DataFormats.FileDrop))
            e.Effect = DragDropEffects.Scroll | DragDropEffects.Copy | DragDropEffects.Move;
         else
            e.Effect = DragDropEffects.None;
         base.OnDragEnter(e);
      }

      /// <summary>
      /// Maps a view to its ribbon page in two chains. The first chain goes by view type, and for
      /// some types by the view's scene context, item source, owner or move handler. The second
      /// chain runs afterwards and replaces the result only when it matches. Returns null when
      /// nothing matches, for example a CameraViewport with an unrecognised scene context. Several
      /// planning-related views all map to planningPage.
      /// </summary>
      private RibbonPage GetRibbonPageFor(object view)
      {
         RibbonPage page = null;
         if (view is CameraViewport)
         {
            var viewport = view as CameraViewport;
            if (viewport.SceneContextProperty is ExternalSource)
               page = homePage;
            else if (viewport.SceneContextProperty is DashboardElement)
               page = dashboardPage;
            else if (viewport.SceneContextProperty is App.Containers.SymbolEditor)
               page = symbolEditorPage;
            else if (viewport.SceneContextProperty is AgentModel.SymbolLooksPresenter)
               page = symbolLooksPage;
         }
         else if (view is FacilityView)
            page = facilityPage;
         else if (view is ProcessListView)
            page = processesPage;
         else if (view is ElementsView)
            page = elementsPage;
         else if (view is TokensView)
            page = tokensPage;
         else if (view is InterfaceView)
         {
            var interfaceView = view as InterfaceView;
            if (interfaceView.CurrentItems is PropertySource)
               page = propertiesPage;
            else if (interfaceView.CurrentItems is StatesView)
               page = statesPage;
            else if (interfaceView.CurrentItems is EventsView)
               page = eventsPage;
            else if (interfaceView.CurrentItems is ExpressionFunctionSource)
               page = functionsPage;
            else if (interfaceView.CurrentItems is InputParameterSource)
               page = inputParametersPage;
         }
         else if (view is ScheduleDataView)
            page = scheduleDataPage;
         else if (view is ListsView)
            page = listsPage;
         else if (view is ChangeoverMatrixView)
            page = changeoversPage;
         else if (view is RateTableSource)
            page = rateTablesPage;
         else
         {
            var tableView = view as TableView;
            if (tableView != null)
            {
               // Example: a TableView whose provider has zero tables gets addTablePage; one or
               // more tables gives tablesPage.
               if (tableView.TableProvider.GetTables().Count == 0)
                  page = addTablePage;
               else
                  page = tablesPage;
            }
            else if (view is OperationalTableView)
               page = planningPage;
            else if (view is LookupTablesView)
               page = lookupTablesPage;
            else if (view is TableWorkScheduleCollection)
               page = workSchedulesPage;
            else if (view is DayPatternsView)
               page = dayPatternsPage;
            else if (view is ExperimentResponseView)
               page = responsesPage;
            else if (view is PathDecoratorView)
               page = pathDecoratorsPage;
            else if (view is ExperimentResultsGridView)
               page = experimentResultsPage;
            else if (view is ExperimentInputSensitivityView)
               page = inputSensitivityPage;
            else if (view is InteractiveResultsGridView)
               page = interactiveResultsPage;
            else if (view is OperationalFacilityView)
               page = planningFacilityPage;
            else if (view is OwnerGanttView)
            {
               if ((view as OwnerGanttView).GetOwner() is AgentModel.PlanAndRiskGanttView)
                  page = planningPage;
               else
                  page = entityGanttPage;
            }
            else if (view is ResourceGanttView)
            {
               if ((view as ResourceGanttView).GetMoveHandler() is AgentModel.PlanRiskResultsPresenter)
                  page = planningPage;
               else
                  page = resourceGanttPage;
            }
         }

         // page is not reset here, so a match in this chain overrides the first chain. With no
         // match, the first chain's page stands.
         if (view is DataConnectorsView)
            page = dataConnectorsPage;
         else if (view is PerformanceSummaryProvider)
            page = planningPage;
         else if (view is PerformanceDetailProvider)
            page = planningPage;
         else if (view is TargetResultsView)
            page = planningPage;
         else if (view is RiskAnalysisView)
            page = planningPage;
         else if (view is ReportView)
         {
            var reportView = view as ReportView;
            if (reportView.ReportSource is InteractiveReportSource)
               page = interactiveReportPage;
            else if (reportView.ReportSource is ResourceSummaryView)
               page = planningPage;
            else if (reportView.ReportSource is ExperimentReportSource)
               page = experimentReportPage;
            else if (reportView.ReportSource is ResourceUsageLogSource)
               page = resourceUsageLogPage;
            else if (reportView.ReportSource is TaskLogSource)
               page = taskLogPage;
         }
         else if (view is ModelListView)
            page = modelsPage;
         else if (view is LibraryView)
            page = librariesPage;
         else if (view is SymbolListView)
            page = symbolsPage;
         else
         {
            var contentView = view as ProjectContentView;
            if (contentView != null)
            {
               if (contentView.GetContent() is TextureMaterialView)
                  page = texturesPage;
               else if (contentView.GetContent() is SkyBoxCollection)
                  page = skyBoxesPage;
            }
            else if (view is ProjectPropertiesView)
               page = projectPropertiesPage;
            else if (view is StartPage)
               page = startPage;
            else if (view is DashboardReportView)
            {
               var dashboardView = view as DashboardReportView;
               if (dashboardView.GetReportModel() is PlanningDashboard)
                  page = planningPage;
               else if (dashboardView.GetReportModel() is InteractiveDashboard)
                  page = dashboardReportsPage;
            }
         }
         return page;
      }

      private void ActivateRibbonPageForView(object view)
      {
         // A deferred view that is not yet ready makes the call a no-op. Otherwise the real view
         // is used.
         var deferredView = view as IIdleTarget.DeferredView;
         if (deferredView != null)
         {
            if (deferredView.GetView() == null)
               return;
            view = deferredView.GetView();
         }
         RibbonPage page = null;
         // The view stays on pendingStates only while its page is selected. The finally block pops
         // it even if selection throws.
         pendingStates.Push(view);
         try
         {
            // Lookup order: the page remembered for this control, then the type mapping, then
            // planningPage or defaultPage depending on planning mode.
            if (view is Control)
               ribbonPagesByControl.TryGetValue(view as Control, out page);
            if (page == null)
               page = GetRibbonPageFor(view);
            if (page == null)
               page = sessionManager.GetEngine().IsPlanningMode() ? planningPage : defaultPage;
            if (TraceControl.GetTraceEnabled())
               Trace.WriteLine("RIBBON: On view shown setting SelectedPage to '" + (page?.Text ?? "[None]"));
            SelectRibbonPage(page);
            if (TraceControl.GetTraceEnabled())
               Trace.WriteLine("RIBBON: On view shown set SelectedPage to '" + (page?.Text ?? "[None]"));
         }
         finally
         {
            pendingStates.Pop();
         }
      }

      private void OnActiveViewChanged(object sender, ProjectController.ProgressArgs args)
      {
         object newView = args.NewValue;
         object oldView = args.OldValue;
         var deferredView = newView as IIdleTarget.DeferredView;
         if (deferredView != null)
         {
            if (deferredView.GetView() == null)
            {
               // When the new view is not ready, this handler is re-registered to run with the
               // same arguments once the view becomes ready, and nothing else happens now.
               deferredView.AddViewReady((s, e) => OnActiveViewChanged(sender, args));
               return;
            }
            newView = deferredView.GetView();
         }
         deferredView = oldView as IIdleTarget.DeferredView;
         if (deferredView != null)
            oldView = deferredView.GetView();
         ActivateRibbonPageForActiveView(oldView, newView);
      }

      /// <summary>
      /// Only records the target page; UpdateToSelectedRibbonPage applies it later. The retry count
      /// is reset for the new target. A new view that is not a Control, or is disposed, leaves the
      /// target null, so no page is selected.
      /// </summary>
      private void ActivateRibbonPageForActiveView(object oldView, object newView)
      {
         selectPageRetries = 0;
         ribbonPageToSelect = null;
         if (TraceControl.GetTraceEnabled())
            Trace.WriteLine("RIBBON: In ActivateRibbonPageForActiveView to set _ribbonPageToSelect. newView is of type '" + (newView?.GetType().Name ?? "[None]") + "'");
         var control = newView as Control;
         if (control != null && !control.IsDisposed)
         {
            if (ribbonPagesByControl.TryGetValue(control, out RibbonPage page))
            {
               if (TraceControl.GetTraceEnabled())
                  Trace.WriteLine("RIBBON: In ActivateRibbonPageForActiveView, found page '" + (page?.Text ?? "[None]") + "' for active control, setting it as _ribbonPageToSelect");
               ribbonPageToSelect = page;
            }
            else
            {
               RibbonPage defaultForView = GetRibbonPageFor(newView);
               if (TraceControl.GetTraceEnabled())
                  Trace.WriteLine("RIBBON: In ActivateRibbonPageForActiveView, getting default page for newView. Page is '" + (defaultForView?.Text ?? "[None]") + "'");
               ribbonPageToSelect = defaultForView;
            }
         }
         if (TraceControl.GetTraceEnabled())
            Trace.WriteLine("RIBBON: Finish ActivateRibbonPageForActiveView to set _ribbonPageToSelect");
      }

      /// <summary>
      /// Remembers the currently selected ribbon page as this control's page, overwriting any
      /// earlier entry. The Disposed handler is attached only when the control is first added, so
      /// one handler removes the entry when the control goes away.
      /// </summary>
      private void TrackViewRibbonPage(object view)
      {
         var control = view as Control;
         if (control != null && !control.IsDisposed)
         {
            if (!ribbonPagesByControl.ContainsKey(control))
               control.Disposed += (s, e) => ribbonPagesByControl.Remove(control);
            ribbonPagesByControl[control] = ribbonControl.SelectedPage;
         }
      }

      /// <summary>
      /// SelectedPage is set to null first, so the final assignment is always a change from null.
      /// page is dereferenced and must not be null.
      /// </summary>
      private void SelectRibbonPage(RibbonPage page)
      {
         RibbonPage previousPage = ribbonControl.SelectedPage;
         ribbonControl.SelectedPage = null;
         if (!page.Visible)
         {
            // When the target page is hidden and differs in category from a previous page that is
            // not the default or start page, the previous contextual category is hidden if the
            // target has no category or no visible page in it.
            if (previousPage != defaultPage && previousPage != startPage && previousPage.Category != null && previousPage.Category != page.Category)
            {
               if (page.Category == null || !page.Category.Pages.Any(p => p.Visible))
                  previousPage.Category.Visible = false;
            }
            // The target's category and then the page itself are made visible before selection.
            if (page.Category?.Visible == false)
               page.Category.Visible = true;
            page.Visible = true;
         }
         ribbonControl.SelectedPage = page;
      }

      /// <summary>
      /// Does nothing when no target is pending. The target is cleared once the ribbon reports it
      /// selected, or after one retry. Example: the first call fails, so retries becomes 1 and the
      /// target is kept; the second call clears it whatever the outcome.
      /// </summary>
      private void UpdateToSelectedRibbonPage()
      {
         if (ribbonPageToSelect != null)
         {
            if (TraceControl.GetTraceEnabled())
               Trace.WriteLine("RIBBON: On UpdateToSelectedRibbonPage setting SelectedPage to '" + (ribbonPageToSelect?.Text ?? "[None]"));
            SelectRibbonPage(ribbonPageToSelect);
            if (TraceControl.GetTraceEnabled())
               Trace.WriteLine($"RIBBON: On UpdateToSelectedRibbonPage set SelectedPage to '{ribbonPageToSelect?.Text ?? "[None]"}. Actual SelectedPage is '{ribbonControl.SelectedPage?.Text ?? "[None]"}'.");
            if (ribbonControl.SelectedPage == ribbonPageToSelect || selectPageRetries >= 1)
            {
               ribbonPageToSelect = null;
               selectPageRetries = 0;
               return;
            }
            selectPageRetries++;
         }
      }
   }
}

namespace Dorvetec
{
   // Views and report sources that GetRibbonPageFor maps to ribbon pages by their type.

   internal class DayPatternsView : DevExpress.XtraEditors.XtraUserControl
   {
   }

   /// <summary>
   /// Has no members; GetRibbonPageFor maps it to dataConnectorsPage by its type alone.
   /// </summary>
   internal class DataConnectorsView : DevExpress.XtraEditors.XtraUserControl
   {
   }

   /// <summary>
   /// Has no members; its type maps it to planningPage.
   /// </summary>
   internal class RiskAnalysisView : DevExpress.XtraEditors.XtraUserControl
   {
   }

   /// <summary>
   /// Has no members; its type maps it to projectPropertiesPage.
   /// </summary>
   internal class ProjectPropertiesView : DevExpress.XtraEditors.XtraUserControl
   {
   }

   /// <summary>Shows one piece of project content (textures, sky boxes).</summary>
   internal class ProjectContentView : DevExpress.XtraEditors.XtraUserControl
   {
      /// <summary>
      /// Set once in the constructor. Its runtime type picks texturesPage or skyBoxesPage, and any
      /// other type gets no page from the content check.
      /// </summary>
      private readonly object content;

      public ProjectContentView(object content)
      {
         this.content = content;
      }

      public object GetContent()
      {
         return content;
      }
   }

   /// <summary>
   /// A ReportView whose source is of this type maps to resourceUsageLogPage.
   /// </summary>
   internal abstract class ResourceUsageLogSource : ClassifiedReport
   {
      protected ResourceUsageLogSource(ProjectController context)
         : base(context)
      {
      }
   }

   /// <summary>
   /// A ReportView whose source is of this type maps to taskLogPage.
   /// </summary>
   internal abstract class TaskLogSource : ClassifiedReport
   {
      protected TaskLogSource(ProjectController context)
         : base(context)
      {
      }
   }
}
