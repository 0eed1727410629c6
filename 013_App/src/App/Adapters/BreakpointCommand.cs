/*
 * Makes setting a breakpoint undoable: Undo clears it and keeps the value the target returns, and
 * the next Do restores that saved value rather than setting a fresh breakpoint.
 */
using System;
using AgentStatistics;
using Commands;

namespace App.Adapters
{
    /// <summary>
    /// A wrapper that allows setting/clearing breakpoints to be undo-able.
    /// </summary>
    internal class BreakpointCommand : IUndoableAction
    {
        private IBreakpointable target;

        private BindingPair savedBreakpoint;

        public BreakpointCommand(IBreakpointable target)
        {
            this.target = target;
        }

        public void Do()
        {
            // A null saved value means the first run, or a clear that returned nothing, so a new
            // breakpoint is set; after a restore the value is dropped and the next Undo captures
            // it again.
            if (savedBreakpoint == null)
            {
                target.SetBreakpoint();
                return;
            }
            target.RestoreBreakpoint(savedBreakpoint);
            savedBreakpoint = null;
        }

        public void Undo()
        {
            savedBreakpoint = target.ClearBreakpoint();
        }

        public override String ToString()
        {
            return "Set Breakpoint";
        }
    }
}
