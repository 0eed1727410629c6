/*
 * Bundles a list of undoable actions into one history item. Do runs them in list order and Undo
 * runs them in reverse order, and each pass runs inside an optional disposable scope made by the
 * factory. The text shown for the bundle is the given description, or one built from the actions'
 * own texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Commands;

namespace App.Adapters
{
    /// <summary>
    /// A wrapper that allows a collection of actions to be run,
    /// but appear like one action from the UndoStack.
    /// </summary>
    internal class CompositeCommand : IUndoableAction
    {
        private String description;

        private readonly IList<IUndoableAction> commands;

        private readonly Func<IDisposable> scopeFactory;

        public CompositeCommand(IList<IUndoableAction> commands, String description, Func<IDisposable> scopeFactory = null)
        {
            this.commands = commands;
            this.scopeFactory = scopeFactory;
            if (description != null)
            {
                this.description = description;
            }
            else
            {
                BuildDescription();
            }
        }

        public CompositeCommand(IList<IUndoableAction> commands, Func<IDisposable> scopeFactory = null) : this(commands, (String)null, scopeFactory)
        {
        }

        private void BuildDescription()
        {
            // With a single action no description is built, so ToString falls back to that
            // action's own text.
            if (commands.Count > 1)
            {
                Type type = commands[0].GetType();
                // If every action has the same runtime type, e.g. three BreakpointCommands, the
                // text becomes "Set Breakpoint (multiple)". Mixed types give one line per action,
                // and UndoManager looks for that newline when it picks its multiple-action
                // wording.
                if (commands.All((IUndoableAction command) => command.GetType() == type))
                {
                    description = commands[0].ToString() + " (multiple)";
                }
                else
                {
                    description = String.Join(Environment.NewLine, from command in commands
                                                                   select command.ToString());
                }
            }
        }

        public void ForEachCommand(Action<IUndoableAction> action)
        {
            foreach (IUndoableAction command in commands)
            {
                action(command);
            }
        }

        public virtual void Do()
        {
            // A null factory gives a null resource, and using skips disposal when the resource is
            // null.
            using (scopeFactory?.Invoke())
            {
                foreach (IUndoableAction command in commands)
                {
                    command.Do();
                }
            }
        }

        public virtual void Undo()
        {
            using (scopeFactory?.Invoke())
            {
                // Walking backwards undoes the last action done first, mirroring the order used in
                // Do.
                for (Int32 index = commands.Count - 1; index >= 0; index--)
                {
                    commands[index].Undo();
                }
            }
        }

        public override String ToString()
        {
            if (description != null)
            {
                return description;
            }
            return commands[0].ToString();
        }
    }
}
