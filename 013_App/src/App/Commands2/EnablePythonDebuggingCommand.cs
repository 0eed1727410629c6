/*
 * Reflects and toggles whether debugging is enabled on the facility model of the project's active
 * run. The update handler resets the command to disabled and unchecked, then, when a run exists,
 * enables it and shows the model's IsDebuggingEnabled value. Execution routes the inverted value
 * through HUX.ChangeValue with a localized label.
 */
using AddInRegistry;
using App.Facility;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;

namespace App.Commands2
{
    internal class EnablePythonDebuggingCommand : CommandBase
    {
        public EnablePythonDebuggingCommand()
            : base(DorvetecCommand.EnablePythonDebugging)
        {
        }
    
        public override string ShortDescription => LocalizedStrings.EnablePythonDebugging_ShortDescription();
    
        public override string LongDescription => LocalizedStrings.EnablePythonDebugging_LongDescription();
    
        public override CommandItem.UpdateHandler UpdateHandler => QueryPythonDebugging;
    
        public override CommandItem.ExecuteHandler ExecuteHandler => EnablePythonDebugging;
    
        private void QueryPythonDebugging(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            // Resetting both state values first means a refresh with no active run never leaves an
            // earlier run's checked state showing.
            command.SetEnabled(false);
            command.SetCurrentValue(false);
            ExperimentRunner runner = projectController.ActiveRun;
            if (runner != null)
            {
                command.SetEnabled(true);
                command.SetCurrentValue(runner.GetFacilityModel().IsDebuggingEnabled());
            }
        }
    
        private void EnablePythonDebugging(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            ExperimentRunner runner = projectController.ActiveRun;
            if (runner != null)
            {
                // The setter lambda receives the facility model and the new value, and is the only
                // place SetDebuggingEnabled is called. GetFacilityModel is called again for each
                // argument.
                command.GetCommandManager().GetContext().GetProjectContext().HUX.ChangeValue(runner.GetFacilityModel(), LocalizedStrings.EnablePythonDebugging(), runner.GetFacilityModel().IsDebuggingEnabled(), !runner.GetFacilityModel().IsDebuggingEnabled(), (FacilityModel facility, bool enabled) =>
                {
                    facility.SetDebuggingEnabled(enabled);
                });
            }
        }
    }
}
