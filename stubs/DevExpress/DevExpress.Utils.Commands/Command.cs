// Stand-in for DevExpress Utils.Commands: Command, an action of a control that menus and keys invoke.
using System;

namespace DevExpress.Utils.Commands
{
    public abstract class Command
    {
        public virtual string MenuCaption => string.Empty;
        public virtual string Description => string.Empty;

        public virtual bool CanExecute() => true;

        public abstract void Execute();
    }

    /// <summary>A command that runs a given action.</summary>
    public class DelegateCommand : Command
    {
        private readonly Action action;

        public DelegateCommand(Action action)
        {
            this.action = action;
        }

        public override void Execute() => action?.Invoke();
    }
}
