extern alias DorvetecApp;

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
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
    /// 024's two design add-ins, loaded from a copy of the App's UserExtensions folder with the add-in
    /// loader's AssemblyLoader (the App's AddInCollection, above it, loads an unsigned add-in only under a
    /// licence), run on a new project's model against the FactMES stand-in's data in a folder of the
    /// test's own (FACTMES_DATA).
    /// </summary>
    public class MesDesignAddInTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "Mes-" + Guid.NewGuid().ToString("N"));
        internal readonly string mesData;
        readonly ModelContext context = new ModelContext();

        public MesDesignAddInTests()
        {
            BuiltOutput.CopyUserExtensions(Path.Combine(folder, "UserExtensions"), "WonderwareMES");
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

        internal IDesignAddIn AddIn(string name)
        {
            return AssemblyLoader.LoadTypes(Path.Combine(folder, "UserExtensions", "WonderwareMES", "WonderwareMES.dll"), null).Item2
                .Where(type => typeof(IDesignAddIn).IsAssignableFrom(type)).Select(type => (IDesignAddIn)Activator.CreateInstance(type)).Single(addIn => addIn.Name == name);
        }

        /// <summary>
        /// Runs the add-in on the windows' thread, as the main window runs it, closing the message box it
        /// ends with (the number of records it handled) once it shows.
        /// </summary>
        static void Execute(IDesignAddIn addIn, IModel model)
        {
            MainWindow.MainWindowTests.OnWindowThread(() => ClosingWhatOpens(() => addIn.Execute(new Design { ActiveModel = model })));
        }

        internal static void ClosingWhatOpens(Action run)
        {
            var open = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList();
            using (var closer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                closer.Tick += (sender, e) => System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Except(open).ToList().ForEach(form => form.Close());
                closer.Start();
                run();
            }
        }

        internal void WriteMesTable(string name, params string[][] rows)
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
            IIntelligentObject press = PressListedWithDowntime(new FreeSpaceSteeringModel(context), out IModel facility);

            Execute(AddIn("Import Downtime"), facility);

            var exceptions = (IRepeatingProperty)press.Properties["WorkPeriodExceptions"];
            Assert.Equal(1, exceptions.Rows.Count);
        }

        /// <summary>
        /// A new model of the project holding the object Press, of a class of its own, listed in the model's table Ents, and the
        /// MES log of its downtime (and of another's).
        /// </summary>
        IIntelligentObject PressListedWithDowntime(DorvetecApp::AddInRegistry.AddInDataSource project, out IModel facility)
        {
            string machine = project.CreateModel(DorvetecApp::Dorvetec.ObjectClass.Fixed, "Machine", null).Name;
            project.CreateModel(DorvetecApp::Dorvetec.ObjectClass.Fixed, null, null);
            var model = project.Models.Last().GetFacility();
            Table2 table = model.AddNewTable();
            table.Name = "Ents";
            table.GetScopeContext().AddPropertyDefinition(new DorvetecApp::App.Model.PropertyDefinition("ent_name"));
            facility = model;
            facility.Tables["Ents"].Rows.Create().Properties["ent_name"].Value = "Press";
            IIntelligentObject press = facility.Facility.IntelligentObjects.CreateObject(machine, FacilityLocation.Zero);
            press.ObjectName = "Press";
            WriteMesTable("Dorvetec_Util_Log_View", new[] { "ent_name", "event_time_local", "event_end_time", "reas_desc" },
                new[] { "Press", "1/2/2026 8:00:00 AM", "1/2/2026 9:30:00 AM", "Jam" },
                new[] { "Lathe", "1/2/2026 8:00:00 AM", "1/2/2026 9:00:00 AM", "Setup" });
            return press;
        }

        // The window's design add-ins with the add-in loaded from the add-in's file (the scan of UserExtensions refuses
        // unsigned add-ins without a licence; the gate stays, the load below it is the same).
        internal sealed class LoadedDesignAddIns : DorvetecApp::App.ResourceLocations.AddInCollection
        {
            public LoadedDesignAddIns(IDesignAddIn addIn) : base(new string[0], null, null)
            {
                loadedItems.Add(new LoadedItem<IDesignAddIn>(addIn, false));
            }
        }

        [Fact]
        public void A_design_add_in_loaded_from_UserExtensions_runs_on_the_active_model_through_the_windows_run_design_add_in_command()
        {
            Views.ViewFactoryTests.InWindow(window =>
            {
                var controller = MainWindow.MainWindowTests.Field<DorvetecApp::Commands.ProjectController>(window, "sessionManager");
                controller.RunCommand(DorvetecApp::Dorvetec.Subdermal.DorvetecCommand.NewProject);
                IIntelligentObject press = PressListedWithDowntime(controller.GetProjectContext().A(), out IModel facility);
                controller.SetActiveRun(controller.GetProjectContext().A().Models.Last());
                DorvetecApp::Commands.DesignContextAccessor.SetModelViewState(controller.GetServices(), new LoadedDesignAddIns(AddIn("Import Downtime")));

                // The design add-ins menu's item of the first add-in.
                ClosingWhatOpens(() => controller.SetCommandValue(DorvetecApp::Dorvetec.Subdermal.DorvetecCommand.RunDesignAddIn, 0));

                Assert.Equal(1, ((IRepeatingProperty)press.Properties["WorkPeriodExceptions"]).Rows.Count);
            });
        }

        [Fact]
        public void Export_schedule_sends_each_planned_job_to_MES_with_its_entity_and_times()
        {
            var project = new FreeSpaceSteeringModel(context);
            project.CreateModel(DorvetecApp::Dorvetec.ObjectClass.Fixed, null, null);
            var model = project.Models.Last().GetFacility();
            Table2 table = model.AddNewTable();
            table.Name = "Jobs";
            foreach (string column in new[] { "wo_id", "oper_id", "seq_no", "state_cd", "first_job" })
                table.GetScopeContext().AddPropertyDefinition(new DorvetecApp::App.Model.PropertyDefinition(column));
            foreach (string column in new[] { "sched_start_time_local", "sched_finish_time_local", "sched_ent_name" })
                table.GetScopeContext().AddState(new DorvetecApp::App.Tables.StringStateDefinition(column, true, false));
            IRow job = ((IModel)model).Tables["Jobs"].Rows.Create();
            foreach (var value in new[] { ("wo_id", "WO1"), ("oper_id", "10"), ("seq_no", "1"), ("state_cd", "1"), ("first_job", "True") })
                job.Properties[value.Item1].Value = value.Item2;
            // The planned times and entity, read in as a project's load reads a row's stored state values (a plan's values while no run holds any).
            using (var reader = System.Xml.XmlReader.Create(new StringReader("<StateValues><StateValue State='sched_start_time_local'>2026-01-02T08:00:00</StateValue><StateValue State='sched_finish_time_local'>2026-01-02T09:30:00</StateValue><StateValue State='sched_ent_name'>Press</StateValue></StateValues>")))
            {
                reader.MoveToContent();
                table.GetChildCollection().A(reader, null, table, 0);
            }
            WriteMesTable("ent", new[] { "ent_id", "ent_name" }, new[] { "7", "Press" });

            Execute(AddIn("Export Schedule to MES"), model);

            Assert.Equal(new[] { "<exec session=\"\" object=\"job\" method=\"UpdateSpecific\"><param name=\"wo_id\">WO1</param><param name=\"oper_id\">10</param><param name=\"seq_no\">1</param>" +
                "<param name=\"sched_start_time_local\">01/02/2026 08:00:00 AM</param><param name=\"sched_finish_time_local\">01/02/2026 09:30:00 AM</param>" +
                "<param name=\"target_sched_ent_id\">7</param><param name=\"spare1\">Press</param><param name=\"state_cd\">2</param></exec>" },
                File.ReadAllLines(Path.Combine(mesData, "commands.log")).Select(line => System.Text.RegularExpressions.Regex.Replace(line, "session=\"[^\"]*\"", "session=\"\"")));
        }

        [Fact]
        public void Export_schedule_sends_the_same_MES_times_under_a_culture_with_other_date_separators_and_no_AM_PM()
        {
            // The add-in runs on the windows' thread, so that thread takes the culture.
            CultureInfo culture = null;
            MainWindow.MainWindowTests.OnWindowThread(() => { culture = CultureInfo.CurrentCulture; CultureInfo.CurrentCulture = new CultureInfo("de-DE"); });
            try
            {
                Export_schedule_sends_each_planned_job_to_MES_with_its_entity_and_times();
            }
            finally
            {
                MainWindow.MainWindowTests.OnWindowThread(() => CultureInfo.CurrentCulture = culture);
            }
        }
    }
}
