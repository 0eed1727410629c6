/*
 * Disconnects a step's exit connector as an undoable step. The target that ReconnectExit returns
 * is kept so that Undo can reconnect it.
 */
using App.Elements;
using App.Facility;
using App.Model2;
using App.Tables;
using Commands;

namespace App.Edits
{
    internal class DisconnectExitCommand : IUndoableAction
    {
        private readonly StepBase step;
        private readonly ConnectorGrid grid;
        private readonly Connector connector;
        private StepBase removedTarget;

        public DisconnectExitCommand(StepBase step, Connector connector, ConnectorGrid grid)
        {
            this.step = step;
            this.connector = connector;
            this.grid = grid;
        }

        public void Do()
        {
            ProcessElement process = step.Process;
            var exit = connector;
            // Acts only when the connector is linked to an entry point whose FXe holds two or more
            // entries. Otherwise removedTarget stays null and Undo does nothing.
            if (exit != null && exit.LinkedEntryPoint != null && connector.LinkedEntryPoint.FXe.Count > 1)
            {
                removedTarget = process.ReconnectExit(step, connector, (StepBase)null);
            }
        }

        public void Undo()
        {
            ProcessElement process = step.Process;
            if (removedTarget != null)
            {
                process.ReconnectExit(step, connector, removedTarget);
                // Reset so that a second Undo without a new Do leaves the connection alone.
                removedTarget = null;
            }
        }

        public override string ToString()
        {
            return $"Disconnect step '{step.InstanceName}' exit '{connector.Name}'";
        }
    }
}
