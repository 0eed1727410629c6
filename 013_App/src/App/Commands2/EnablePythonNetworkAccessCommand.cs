/*
 * Reflects and toggles network access on the facility model of the project's active run, and keeps
 * the script hash state in step with it. Update disables and unchecks the command, then enables it
 * and shows IsNetworkAccessEnabled when a run exists. Execution changes the flag through
 * HUX.ChangeValue. It then reads the flag again: when enabled, it edits the model's scripts hash
 * and marks the model read-only; otherwise it copies the model's scripts hash into ScriptsHash on
 * the object from aZ().
 */
using AddInContexts;
using AddInRegistry;
using App.Facility;
using App.Support2;
using Commands;
using Dorvetec.Subdermal;
using System;

namespace App.Commands2
{
    internal class EnablePythonNetworkAccessCommand : CommandBase
    {
        public EnablePythonNetworkAccessCommand()
            : base(DorvetecCommand.EnablePythonNetworkAccess)
        {
        }
    
        public override string ShortDescription => LocalizedStrings.EnablePythonNetworkAccess_ShortDescription();
    
        public override string LongDescription => LocalizedStrings.EnablePythonNetworkAccess_LongDescription();
    
        public override CommandItem.UpdateHandler UpdateHandler => QueryPythonNetworkAccess;
    
        public override CommandItem.ExecuteHandler ExecuteHandler => EnablePythonNetworkAccess;
    
        private void QueryPythonNetworkAccess(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            command.SetEnabled(false);
            command.SetCurrentValue(false);
            ExperimentRunner runner = projectController.ActiveRun;
            if (runner != null)
            {
                command.SetEnabled(true);
                command.SetCurrentValue(runner.GetFacilityModel().IsNetworkAccessEnabled());
            }
        }
    
        private void EnablePythonNetworkAccess(CommandItem command)
        {
            ProjectController projectController = command.GetCommandManager().GetContext();
            ExperimentRunner runner = projectController.ActiveRun;
            if (runner != null)
            {
                command.GetCommandManager().GetContext().GetProjectContext().HUX.ChangeValue(runner.GetFacilityModel(), LocalizedStrings.EnablePythonNetworkAccess(), runner.GetFacilityModel().IsNetworkAccessEnabled(), !runner.GetFacilityModel().IsNetworkAccessEnabled(), (FacilityModel facility, bool enabled) =>
                {
                    facility.SetNetworkAccessEnabled(enabled);
                });
                // Any exception from either branch is caught and only its message is written to
                // the console, and nothing here reverses the flag change made above.
                try
                {
                    // Read after ChangeValue returns, so the branch follows whatever value the
                    // model holds at that point.
                    if (runner.GetFacilityModel().IsNetworkAccessEnabled())
                    {
                        runner.GetFacilityModel().EditScriptsHash();
                        ReadOnlyGuard.SetReadOnly("", runner.GetFacilityModel());
                    }
                    else
                    {
                        runner.aZ().ScriptsHash.SetHash(runner.GetFacilityModel().GetScriptsHash());
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
    }
}
