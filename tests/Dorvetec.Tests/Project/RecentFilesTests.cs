extern alias DorvetecApp;

using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using DevExpress.XtraEditors;
using DorvetecApp::App.Resources;
using Dorvetec.Tests.MainWindow;
using Xunit;

namespace Dorvetec.Tests.Project
{
    public class RecentFilesTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "RecentFiles-" + Guid.NewGuid().ToString("N"));

        public RecentFilesTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // The start page's list of recent projects as the main window makes it, over the saved setting.
        private static RecentFileList List(StringCollection saved) => new RecentFileList(null, new PanelControl(), saved, null, null, null, false, false, new string[0]);

        // The start page's list of recent folders, which shows full paths.
        private static RecentFileList Places(StringCollection saved) => new RecentFileList(null, new PanelControl(), saved, null, null, null, true, false, new string[0]);

        private string Project(int number)
        {
            string path = Path.Combine(folder, "Project" + number + ".spfx");
            File.WriteAllText(path, string.Empty);
            return path;
        }

        // The list's entries are controls: they are made on the windows' thread.
        [Fact]
        public void A_project_opened_again_by_another_spelling_of_its_path_moves_to_the_top_once() => MainWindowTests.OnWindowThread(() =>
        {
            RecentFileList recent = List(new StringCollection());
            string first = Project(1);
            recent.AddRecentFile(first);
            recent.AddRecentFile(Project(2));

            recent.AddRecentFile(Path.Combine(folder, ".", "Project1.spfx"));

            Assert.Equal(2, recent.Count);
            Assert.Equal(Path.Combine(folder, ".", "Project1.spfx"), recent[0]);
        });

        [Fact]
        public void The_list_keeps_twelve_projects_dropping_the_oldest_unpinned_and_the_next_start_restores_order_and_pins() => MainWindowTests.OnWindowThread(() =>
        {
            var saved = new StringCollection();
            RecentFileList recent = List(saved);
            recent.AddRecentFile("*" + Project(0));
            for (int number = 1; number <= 12; number++)
                recent.AddRecentFile(Project(number));

            Assert.Equal(12, recent.Count);
            Assert.Contains(Project(0), recent.Cast<string>());
            Assert.DoesNotContain(Project(1), recent.Cast<string>());

            recent.SaveRecentFiles();
            RecentFileList next = List(saved);
            next.LoadRecentFiles();
            Assert.Equal(recent.Cast<string>(), next.Cast<string>());
            Assert.True(next.IsPinned(Project(0)));
            Assert.False(next.IsPinned(Project(12)));
        });

        [Fact]
        public void The_folder_list_restores_its_saved_folders_and_the_folders_of_the_projects_in_the_log_file() => MainWindowTests.OnWindowThread(() =>
        {
            string project = Project(1);
            RecentFileList places = Places(new StringCollection { folder });
            places.LoadRecentFiles();
            Assert.Equal(new[] { folder }, places.Cast<string>());

            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DorvetecRecentFiles.ini");
            File.WriteAllText(log, project + Environment.NewLine);
            try
            {
                RecentFileList logged = Places(new StringCollection());
                logged.LoadRecentFiles();
                Assert.Equal(new[] { folder }, logged.Cast<string>());
            }
            finally
            {
                File.Delete(log);
            }
        });
    }
}
