/*
 * Registers command items under one manager, maps control types to the adapters that render
 * commands, and gates execution through a stack of update locks. Adding an item to the collection
 * hands it this manager, which its instance list and execution paths rely on. UpdateAll refreshes
 * every registered command, and ExecutionScope lets a caller push at most one extra lock and pop
 * it on dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Dorvetec.Subdermal;

namespace Commands
{
    /// <summary>
    /// Holds commands keyed by their DorvetecCommand, the adapters keyed by exact control type, and
    /// a stack of update locks that gates execution.
    /// </summary>
    internal class CommandManager : Component
    {
        private readonly ProjectController context;

        public class CommandCollection
        {
            private Dictionary<DorvetecCommand, CommandItem> commands;
            private CommandManager manager;

            internal CommandCollection(CommandManager router)
            {
                this.manager = router;
                this.commands = new Dictionary<DorvetecCommand, CommandItem>();
            }

            public Dictionary<DorvetecCommand, CommandItem>.Enumerator GetCommandEntries() => this.commands.GetEnumerator();

            /// <summary>
            /// The manager is attached before the dictionary insert, so an item whose command is
            /// already registered still gets this manager before Add throws.
            /// </summary>
            public CommandItem Add(CommandItem command)
            {
                command.SetCommandManager(this.manager);
                this.commands.Add(command.GetCommand(), command);
                return command;
            }

            /// <summary>
            /// Throws KeyNotFoundException for an unregistered command; Find and Get behave the
            /// same and never return null.
            /// </summary>
            public CommandItem this[DorvetecCommand message] => this.commands[message];

            // The same add and lookup under the names callers use.
            public CommandItem A(CommandItem command) => this.Add(command);

            public CommandItem A(DorvetecCommand message) => this[message];

            public CommandItem Find(DorvetecCommand message) => this[message];

            public CommandItem Get(DorvetecCommand message) => this[message];
        }

        /// <summary>
        /// Remembers the stack depth at creation. Push adds a lock only while nothing has been
        /// pushed since, and Dispose pops only above that depth. For example, from the
        /// constructor's depth of 1, Push gives 2, a second Push does nothing, and Dispose returns
        /// to 1.
        /// </summary>
        public class ExecutionScope : IDisposable
        {
            private readonly System.Collections.Generic.Stack<App.ResourceLocations.UpdateLock> scopes;
            private readonly int initialCount;

            public ExecutionScope(System.Collections.Generic.Stack<App.ResourceLocations.UpdateLock> stack)
            {
                this.scopes = stack;
                this.initialCount = this.scopes.Count;
            }

            public void Push()
            {
                if (this.scopes.Count == this.initialCount)
                {
                    this.scopes.Push(new App.ResourceLocations.UpdateLock(null));
                }
            }

            public void Dispose()
            {
                if (this.scopes.Count > this.initialCount)
                {
                    this.scopes.Pop();
                }
            }
        }

        private readonly Stack<App.ResourceLocations.UpdateLock> scopes = new Stack<App.ResourceLocations.UpdateLock>();

        public CommandManager(ProjectController controlHost = null) 
        {
            this.context = controlHost;
            this.commands = new CommandCollection(this);
            this.adapters = new Dictionary<Type, ControlAdapter>();
            // Seeds a base lock so Peek in CanExecute and BeginExecution always finds a top
            // element; Peek on an empty Stack throws.
            scopes.Push(new App.ResourceLocations.UpdateLock(null));
        }
        public ProjectController GetContext() => this.context;
        
        private CommandCollection commands;

        public CommandCollection GetCommands() => this.commands;

        // The controller, the commands and a new scope under the names callers use.
        public ProjectController GetController() => this.GetContext();

        public CommandCollection GetCommandSet() => this.GetCommands();

        internal ExecutionScope CreateScope() => this.BeginScope();

        private Dictionary<Type, ControlAdapter> adapters;
        public void RegisterAdapter(Type type, ControlAdapter value) => this.adapters.Add(type, value);
        /// <summary>
        /// Matches the exact runtime type, so a subclass needs its own registration; an
        /// unregistered type throws KeyNotFoundException, and RegisterAdapter throws on a duplicate
        /// type.
        /// </summary>
        internal ControlAdapter GetAdapter(object instance) => this.adapters[instance.GetType()];
        public void UpdateAll(object sender, EventArgs e)
        {
            using (var enumerator = this.commands.GetCommandEntries())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Value is CommandItem command)
                    {
                        command.ApplyUpdate();
                    }
                }
            }
        }
        private Dorvetec.Subdermal.DorvetecCommand activeCommand;

        public Dorvetec.Subdermal.DorvetecCommand GetActiveCommand() => this.activeCommand;

        private void SetActiveCommand(Dorvetec.Subdermal.DorvetecCommand value) => this.activeCommand = value;

        /// <summary>
        /// Records and logs the command, then returns the top lock's b result as the scope disposed
        /// after the handlers.
        /// </summary>
        internal IDisposable BeginExecution(Dorvetec.Subdermal.DorvetecCommand command)
        {
            this.SetActiveCommand(command);
            this.GetContext()?.WriteLog($"Executing [{command}]");
            return this.scopes.Peek().b();
        }

        internal bool CanExecute() => !this.scopes.Peek().A();

        internal ExecutionScope BeginScope() => new ExecutionScope(this.scopes);
    }
}
