extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DorvetecApp::App.Adapters;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec.Subdermal;
using Dorvetec.Tests.MainWindow;
using Xunit;

namespace Dorvetec.Tests.Symbols
{
    public class CadImportTests
    {
        // Two lines of a drawing in metres: 10 along x, then 5 along y.
        const string Drawing = "0\nSECTION\n2\nHEADER\n9\n$INSUNITS\n70\n6\n0\nENDSEC\n0\nSECTION\n2\nENTITIES\n" +
            "0\nLINE\n8\n0\n10\n0.0\n20\n0.0\n30\n0.0\n11\n10.0\n21\n0.0\n31\n0.0\n" +
            "0\nLINE\n8\n0\n10\n10.0\n20\n0.0\n30\n0.0\n11\n10.0\n21\n5.0\n31\n0.0\n0\nENDSEC\n0\nEOF\n";

        [Fact]
        public void A_DXF_drawing_imports_as_a_symbol_with_its_lines()
        {
            string folder = Path.Combine(Path.GetTempPath(), "CadImport-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "Conveyor.dxf");
            File.WriteAllText(file, Drawing);
            try
            {
                MainWindowTests.OnWindowThread(() =>
                {
                    using (var window = MainWindowTests.CreateMainWindow(folder))
                    {
                        window.Show();
                        Application.DoEvents();
                        ProjectController controller = MainWindowTests.Field<ProjectController>(window, "sessionManager");
                        controller.RunCommand(DorvetecCommand.NewProject);
                        var notices = new List<string>();
                        MainWindowTests.Field<DorvetecApp::App.ResourceLocations.ServiceHost>(window, "hostServices").SuppressInteractiveNotifications(notices.Add);

                        // The command asks for the file with the window's open dialog, then for the importer's
                        // options and whether to import: the file is typed into the dialog, the others get OK and Yes.
                        using (var answer = new Timer { Interval = 200 })
                        {
                            answer.Tick += (sender, e) =>
                            {
                                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
                                {
                                    if (dialog.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(dialog) is OpenFileDialog open)
                                    {
                                        MonoDialogPart<ComboBox>(open, "fileNameComboBox").Text = file;
                                        MonoDialogPart<Button>(open, "openSaveButton").PerformClick();
                                    }
                                    else
                                        dialog.DialogResult = dialog.GetType().Name.Contains("MessageBox") ? DialogResult.Yes : DialogResult.OK;
                                }
                            };
                            answer.Start();
                            controller.RunCommand(DorvetecCommand.ImportExternalSymbol);
                        }
                        Assert.True(notices.Count == 0, string.Join("; ", notices));

                        SymbolDefinition symbol = controller.GetProjectContext().A().bz().GetItems().Last();
                        Assert.Equal("Conveyor", symbol.Name);
                        Assert.Equal(10.0, symbol.GetWidth(), 3);
                        Assert.Equal(5.0, symbol.GetDepth(), 3);
                    }
                });
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>A part of Mono's file dialog form, which the dialog keeps in a field of that name.</summary>
        static T MonoDialogPart<T>(FileDialog dialog, string name) =>
            (T)typeof(FileDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
    }
}
