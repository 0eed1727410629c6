/*
 * Runs the import or export script selected in the active hierarchy view against the facility
 * model of the active run. Each RunScript overload reads the facility again and opens an
 * ExportRunContext. It switches to interactive mode when debugging is enabled, then runs the
 * script and reports any non-empty error string to the host window.
 */
using System;
using Commands;
using AddInContexts;
using AddInRegistry;
using App.Experimentation;
using App.Facility;
using App.Support2;

namespace App.Commands2
{
    class RunDataScriptCommand : CommandBase
    {
        public RunDataScriptCommand() : base(Dorvetec.Subdermal.DorvetecCommand.RunDataScript)
        {
        }

        public override CommandItem.UpdateHandler UpdateHandler
            => (item) =>
            {
                ProjectController controller = item.GetCommandManager().GetContext();
                // Enabling accepts any ScriptObjectBase, but execution acts only on
                // ImportScriptItem and ExportScript; any other subclass leaves the command enabled
                // but doing nothing.
                item.SetEnabled(controller.ActiveRun?.GetFacilityModel() != null && controller.ActiveHierarchyView()?.ad() is ScriptObjectBase);
            };

        public override CommandItem.ExecuteHandler ExecuteHandler
            => (item) =>
            {
                // The static type of the pattern variable, ImportScriptItem or ExportScript,
                // decides by overload resolution which RunScript overload is called.
                if (item.GetCommandManager().GetContext().ActiveHierarchyView()?.ad() is ImportScriptItem importScript)
                {
                    RunScript(item.GetCommandManager().GetContext(), importScript);
                }

                else if (item.GetCommandManager().GetContext().ActiveHierarchyView()?.ad() is ExportScript exportScript)
                {
                    RunScript(item.GetCommandManager().GetContext(), exportScript);
                }
            };

        public override string ShortDescription
            => LocalizedStrings.Lk();

        public override string LongDescription
            => LocalizedStrings.LK();

        private static void RunScript(ProjectController controller, ImportScriptItem script)
        {
            // The facility is read again here, so if there is no longer a run or facility model,
            // the method returns without doing anything.
            FacilityModel facility = controller.ActiveRun?.GetFacilityModel();

            if (facility == null)
            {
                return;
            }

            using (ExportRunContext context = new(null, facility))
            {
                if (facility.IsDebuggingEnabled())
                {
                    // In debugging mode, the run state is requested for the script before the
                    // runtime is switched to interactive mode.
                    context.GetRunState(script);
                    facility.Runtime.NotifyRunModeChanged(ExperimentRunner.RunMode.InteractiveMode);
                }

                // The script runs twice, first with null and then with String.Empty as the third
                // argument. The second call happens even when the first reports an error. Each
                // error is shown with its own format string, with the script name as {0} and the
                // error as {1}.
                string error = script.ExecuteScript(context, facility.GetImportDirectory(), null, script.GetParameterValuesFrom(null));

                if (!String.IsNullOrEmpty(error))
                {
                    controller.GetHostWindow().NotifyError(String.Format(LocalizedStrings.Ll(), script.Name, error), false);
                }

                error = script.ExecuteScript(context, facility.GetImportDirectory(), String.Empty, script.GetParameterValuesFrom(null));

                if (!String.IsNullOrEmpty(error))
                {
                    controller.GetHostWindow().NotifyError(String.Format(LocalizedStrings.LL(), script.Name, error), false);
                }
            }
        }

        private static void RunScript(ProjectController controller, ExportScript script)
        {
            FacilityModel facility = controller.ActiveRun?.GetFacilityModel();

            if (facility == null)
            {
                return;
            }

            using (ExportRunContext context = new(null, facility))
            {
                if (facility.IsDebuggingEnabled())
                {
                    context.GetRunState(script);
                    facility.Runtime.NotifyRunModeChanged(ExperimentRunner.RunMode.InteractiveMode);
                }

                string error = script.RunExport(context, script.GetParameterValuesFrom(null), facility.GetExportDirectory(), System.Array.Empty<string>(), null, null);

                if (!String.IsNullOrEmpty(error))
                {
                    controller.GetHostWindow().NotifyError(String.Format(LocalizedStrings.Lj(), script.Name, error), false);
                }
            }
        }
    }
}
