extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DorvetecApp::AddInLoader;
using DorvetecApp::AgentStatistics;
using DorvetecApp::App.Drawing;
using DorvetecApp::App.Tables;
using GalteZa;
using GalteZa.Extensions;
using GalteZa.Graphics;
using Xunit;

namespace Dorvetec.Tests.Experiments
{
    /// <summary>
    /// 024's two design add-ins, loaded from a copy of the App's UserExtensions folder as the App's
    /// AddInCollection loads them, run on a new project's model against the FactMES stand-in's data in a
    /// folder of the test's own (FACTMES_DATA).
    /// </summary>
    public class MesDesignAddInTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "Mes-" + Guid.NewGuid().ToString("N"));
        readonly string mesData;
        readonly ModelContext context = new ModelContext();

        public MesDesignAddInTests()
        {
            var testDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            var root = testDirectory;
            while (!File.Exists(Path.Combine(root.FullName, "Dorvetec.sln")))
                root = root.Parent;
            string built = Path.Combine(root.FullName, "013_App", "bin", testDirectory.Name, "UserExtensions", "WonderwareMES");
            foreach (string file in Directory.GetFiles(built))
            {
                Directory.CreateDirectory(Path.Combine(folder, "UserExtensions", "WonderwareMES"));
                File.Copy(file, Path.Combine(folder, "UserExtensions", "WonderwareMES", Path.GetFileName(file)));
            }
            mesData = Path.Combine(folder, "FactMES");
            Directory.CreateDirectory(mesData);
            Environment.SetEnvironmentVariable("FACTMES_DATA", mesData);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FACTMES_DATA", null);
            Directory.Delete(folder, true);
        }

        class Design : IDesignContext
        {
            public IModel ActiveModel { get; set; }
            public IDravoTra ActiveProject => null;
            public IExperiment ActiveExperiment => null;
            public IModelGraphics ActiveModelGraphics => null;
            public IEnumerable<IIntelligentObject> ActiveModelSelectedObjects => new IIntelligentObject[0];
            public void ExecuteUICommand(string commandName, object argument) { }
        }

        IDesignAddIn AddIn(string name)
        {
            return AssemblyLoader.LoadTypes(Path.Combine(folder, "UserExtensions", "WonderwareMES", "WonderwareMES.dll"), null).Item2
                .Where(type => typeof(IDesignAddIn).IsAssignableFrom(type)).Select(type => (IDesignAddIn)Activator.CreateInstance(type)).Single(addIn => addIn.Name == name);
        }

        void WriteMesTable(string name, params string[][] rows)
        {
            var table = new DataTable(name);
            foreach (string column in rows[0])
                table.Columns.Add(column);
            foreach (string[] row in rows.Skip(1))
                table.Rows.Add(row);
            var dataSet = new DataSet();
            dataSet.Tables.Add(table);
            dataSet.WriteXml(Path.Combine(mesData, name + ".xml"), XmlWriteMode.WriteSchema);
        }

        [Fact]
        public void Import_downtime_fills_each_listed_objects_work_period_exceptions_from_the_MES_log()
        {
            var project = new FreeSpaceSteeringModel(context);
            string machine = project.A(DorvetecApp::Dorvetec.ObjectClass.Fixed, "Machine", null).Name;
            project.A(DorvetecApp::Dorvetec.ObjectClass.Fixed, null, null);
            var model = project.Models.Last().GetFacility();
            Table2 table = model.AddNewTable();
            table.Name = "Ents";
            table.GetScopeContext().AddPropertyDefinition(new DorvetecApp::App.Model.PropertyDefinition("ent_name"));
            IModel facility = model;
            facility.Tables["Ents"].Rows.Create().Properties["ent_name"].Value = "Press";
            IIntelligentObject press = facility.Facility.IntelligentObjects.CreateObject(machine, FacilityLocation.Zero);
            press.ObjectName = "Press";
            WriteMesTable("Dorvetec_Util_Log_View", new[] { "ent_name", "event_time_local", "event_end_time", "reas_desc" },
                new[] { "Press", "1/2/2026 8:00:00 AM", "1/2/2026 9:30:00 AM", "Jam" },
                new[] { "Lathe", "1/2/2026 8:00:00 AM", "1/2/2026 9:00:00 AM", "Setup" });

            // It ends by showing the count in a message box (the tests run under Xvfb), closed here once it shows.
            using (var closer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                closer.Tick += (sender, e) => { foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList()) form.Close(); };
                closer.Start();
                AddIn("Import Downtime").Execute(new Design { ActiveModel = facility });
            }

            var exceptions = (IRepeatingProperty)press.Properties["WorkPeriodExceptions"];
            Assert.Equal(1, exceptions.Rows.Count);
        }
    }
}
