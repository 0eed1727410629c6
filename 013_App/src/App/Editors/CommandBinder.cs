using System.Collections.Generic;
using System.ComponentModel;
using Commands;
using Dorvetec.Subdermal;

namespace App.Editors
{
    /// <summary>
    /// Binds a view's controls and menu items to commands from the designer: each bound component
    /// becomes an instance of its command in the command manager the view sets, so the command
    /// keeps it enabled, visible and up to date. Components bound before the manager is set are
    /// registered when it is set; a new manager takes them over from the old one.
    /// </summary>
    internal class CommandBinder : Component
    {
        private readonly List<KeyValuePair<Component, DorvetecCommand>> bindings = new List<KeyValuePair<Component, DorvetecCommand>>();

        private CommandManager commandManager;

        public CommandBinder(IContainer container)
        {
            container.Add(this);
        }

        /// <summary>
        /// The command manager whose commands the bound components belong to.
        /// </summary>
        public CommandManager CommandManager
        {
            get => this.commandManager;
            set
            {
                if (this.commandManager == value)
                {
                    return;
                }

                this.UnregisterAll();
                this.commandManager = value;
                foreach (var binding in this.bindings)
                {
                    this.Register(binding.Key, binding.Value);
                }
            }
        }

        public CommandManager Hrm
        {
            set => this.CommandManager = value;
        }

        public CommandManager CommandDispatcher
        {
            set => this.CommandManager = value;
        }

        public CommandManager CommandControl
        {
            set => this.CommandManager = value;
        }

        public CommandManager CommandContext
        {
            set => this.CommandManager = value;
        }

        /// <summary>
        /// Binds the component to the command.
        /// </summary>
        public void SetCommand(Component component, DorvetecCommand command)
        {
            this.bindings.Add(new KeyValuePair<Component, DorvetecCommand>(component, command));
            this.Register(component, command);
        }

        public void SetDorvetecCommand(Component component, DorvetecCommand command) => this.SetCommand(component, command);

        /// <summary>
        /// The command the component is bound to; the default command when it is bound to none.
        /// </summary>
        public DorvetecCommand GetCommand(Component component)
        {
            foreach (var binding in this.bindings)
            {
                if (binding.Key == component)
                {
                    return binding.Value;
                }
            }

            return default;
        }

        public void A(Component component, DorvetecCommand command) => this.SetCommand(component, command);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.UnregisterAll();
                this.commandManager = null;
            }

            base.Dispose(disposing);
        }

        private void Register(Component component, DorvetecCommand command)
        {
            this.commandManager?.GetCommands()[command].GetInstances().Add(component);
        }

        private void UnregisterAll()
        {
            if (this.commandManager == null)
            {
                return;
            }

            foreach (var binding in this.bindings)
            {
                this.commandManager.GetCommands()[binding.Value].GetInstances().Remove(binding.Key);
            }
        }
    }
}
