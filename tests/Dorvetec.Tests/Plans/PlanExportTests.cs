extern alias DorvetecApp;

using System;
using System.IO;
using System.Linq;
using DorvetecApp::AddInRegistry;
using DorvetecApp::AutoCompleteProviders;
using DorvetecApp::App.Facility;
using DorvetecApp::App.Model;
using DorvetecApp::App.Tables;
using DorvetecApp::Commands;
using DorvetecApp::Dorvetec;
using DorvetecApp::Dorvetec.Containers;
using DorvetecApp::Dorvetec.DorvetecEnums;
using DorvetecApp::Dorvetec.Subdermal;
using Dorvetec.Tests.Experiments;
using Dorvetec.Tests.MainWindow;
using GalteZa;
using Xunit;
using RunEndType = Dorvetec.RunEndType;

namespace Dorvetec.Tests.Plans
{
    public class PlanExportTests
    {
        [Fact]
        public void Export_schedule_to_MES_sends_the_job_with_the_start_and_finish_times_a_plan_assigned_to_its_date_and_time_state_columns()
        {
            using (var mes = new MesDesignAddInTests())
            {
                Views.ViewFactoryTests.InWindow(window =>
                {
                    var controller = MainWindowTests.Field<ProjectController>(window, "sessionManager");
                    // A new project's model, added as the export's own tests add it (no undo history for the add-in's run to ask about).
                    controller.RunCommand(DorvetecCommand.NewProject);
                    controller.GetProjectContext().A().CreateModel(ObjectClass.Fixed, null, null);
                    var model = controller.GetProjectContext().A().Models.Last();
                    FacilityModel definition = model.GetFacilityModel();
                    // The job table the add-in reads, its planned start and finish as date-and-time state columns.
                    Table2 table = definition.AddNewTable();
                    table.Name = "Jobs";
                    foreach (string column in new[] { "wo_id", "oper_id", "seq_no", "state_cd", "first_job" })
                        table.GetScopeContext().AddPropertyDefinition(new PropertyDefinition(column));
                    foreach (var column in new[] { ("sched_start_time_local", (IDataItemFactory)new DateTimeStateFactory()), ("sched_finish_time_local", new DateTimeStateFactory()), ("sched_ent_name", new StringStateFactory()) })
                    {
                        StateVariable2 state = column.Item2.Create(table.GetScopeContext());
                        state.Name = column.Item1;
                        table.GetScopeContext().AddState(state);
                    }
                    IRow job = ((IModel)definition).Tables["Jobs"].Rows.Create();
                    foreach (var value in new[] { ("wo_id", "WO1"), ("oper_id", "10"), ("seq_no", "1"), ("state_cd", "1"), ("first_job", "True") })
                        job.Properties[value.Item1].Value = value.Item2;
                    FlowBuilder.StartBuilder(definition, ObjectClass.Object, (int)ObjectInterfaceProcess.OnRunInitialized, ElementScope.Private, null).Begin
                        .SetRow("Jobs", "1").Assign("Jobs.sched_start_time_local", "TimeNow").Assign("Jobs.sched_ent_name", "\"Press\"")
                        .Delay("1.5").Assign("Jobs.sched_finish_time_local", "TimeNow").End()
                        .Steps().ForEach(step => step.propertyGroup.Bz());
                    model.GetSettings().StartTime = new DateTime(2026, 1, 2, 8, 0, 0);
                    model.GetSettings().RunEndType = RunEndType.RunLength;
                    model.GetSettings().EndTimeHours = 2;

                    // The Run Plan command's path below its licence check (Model.BU(), in RunPlanning).
                    model.ResetAndInitialize(Table2.ColumnRole.Key, false);
                    model.EndRunSafely();
                    model.RunSilent(null, ExperimentRunner.RunMode.OperationalPlanningMode, true);
                    mes.WriteMesTable("ent", new[] { "ent_id", "ent_name" }, new[] { "7", "Press" });

                    // The window's Run Design Add-In on the active model, as the export runs from its menu.
                    controller.SetActiveRun(model);
                    DesignContextAccessor.SetModelViewState(controller.GetServices(), new MesDesignAddInTests.LoadedDesignAddIns(mes.AddIn("Export Schedule to MES")));
                    MesDesignAddInTests.ClosingWhatOpens(() => controller.SetCommandValue(DorvetecCommand.RunDesignAddIn, 0));
                });

                Assert.Contains("<param name=\"sched_start_time_local\">01/02/2026 08:00:00 AM</param><param name=\"sched_finish_time_local\">01/02/2026 09:30:00 AM</param>",
                    File.ReadAllText(Path.Combine(mes.mesData, "commands.log")));
            }
        }
    }
}
