/*
 * Binds one DorvetecCommand to its handlers and to the UI instances that show it, and keeps the
 * displayed state in fields. Setters record each change as a bit in a dirty mask. ApplyUpdate
 * clears the mask, runs the update handlers, then pushes only the marked properties to every
 * registered instance, using the adapter the command manager holds for that instance's type.
 * Execution goes through the command manager, which can refuse it and which wraps a run in a
 * disposable scope. The command manager must be set before instances are added or updates are
 * applied, because both look adapters up through it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dorvetec.Subdermal;

namespace Commands
{
    internal class CommandItem
    {
        /// <summary>
        /// Pairs a registered UI instance with an optional callback; when Changed is set, it
        /// receives value updates instead of the adapter's SetValue.
        /// </summary>
        public class InstanceEntry
        {
            public object Instance;
            public System.Action<object> Changed;
            internal InstanceEntry(object instance, System.Action<object> onSetValue)
            {
                this.Instance = instance;
                this.Changed = onSetValue;
            }
        }

        /// <summary>
        /// Holds the owning command's instances in insertion order and keeps each type's adapter
        /// informed as instances come and go.
        /// </summary>
        public sealed class InstanceList : IEnumerable<InstanceEntry>
        {
            List<InstanceEntry> entries = new List<InstanceEntry>();
            CommandItem owner;

            internal InstanceList(CommandItem command)
            {
                this.owner = command;
            }

            public void Add(object instance)
            {
                this.AddWithCallback(instance, null);
            }

            /// <summary>
            /// Appends the entry, then fetches the adapter for the instance's exact runtime type
            /// and gives it the current enabled and visible state before registering the pair.
            /// Availability, captions and value are not pushed here; they reach the instance on a
            /// later ApplyUpdate only if marked dirty. The owner needs a command manager and an
            /// adapter registered for the type, or the lookup fails after the entry has already
            /// been appended.
            /// </summary>
            public void AddWithCallback(object instance, System.Action<object> onSetValue)
            {
                this.entries.Add(new InstanceEntry(instance, onSetValue));

                var controller = this.owner.GetCommandManager().GetAdapter(instance);
                controller.Enable(instance, this.owner.IsEnabled());
                controller.Visible(instance, this.owner.IsVisible());
                controller.InstanceAdded(instance, this.owner);
            }

            public void Remove(object instance)
            {
                // Notifies the adapter first, then removes every entry holding this same
                // reference, so duplicates go together.
                var controller = this.owner.commandManager.GetAdapter(instance);
                controller.InstanceRemoved(instance);

                this.entries.RemoveAll(x => x.Instance == instance );
            }

            public void SetCallback(object instance, System.Action<object> onSetValue)
            {
                // Changes only the first entry for this reference; an unknown instance is ignored
                // rather than added.
                var entry = this.entries.Find(x => x.Instance == instance);
                if (entry != null)
                {
                    entry.Changed = onSetValue;
                }
            }

            public void ForEachEntry(System.Action<InstanceEntry> action) => this.entries.ForEach(action);

            // The operations above under the names the menu bindings and the controller call.
            public void A(object instance) => this.Add(instance);
            public void A(object instance, System.Action<object> onSetValue) => this.AddWithCallback(instance, onSetValue);
            public void a(object instance) => this.Remove(instance);
            public void a(object instance, System.Action<object> onSetValue) => this.SetCallback(instance, onSetValue);
            public void OnOpened(object instance) => this.Add(instance);
            public void OnClosed(object instance) => this.Remove(instance);

            System.Collections.Generic.IEnumerator<InstanceEntry> IEnumerable<InstanceEntry>.GetEnumerator() => entries.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => entries.GetEnumerator();
        };

        public delegate void UpdateHandler(CommandItem command);
        /// <summary>
        /// Bit mask of properties changed since the last ApplyUpdate began; only setters that carry
        /// a flag add to it, and ApplyChanges reads it.
        /// </summary>
        private DirtyFlags dirtyFlags;
        private UpdateHandler updateHandlers;
        /// <summary>
        /// Adding null leaves the chain unchanged, so the constructors can pass unused handler
        /// kinds straight through.
        /// </summary>
        public void AddUpdate(UpdateHandler handlerUpdate) => updateHandlers += handlerUpdate;
        public void RemoveUpdate(UpdateHandler handlerUpdate) => updateHandlers -= handlerUpdate;

        public delegate void ExecuteHandler(CommandItem command);
        private ExecuteHandler executeHandlers;
        public void AddExecute(ExecuteHandler handlerExecute) => executeHandlers += handlerExecute;
        public void RemoveExecute(ExecuteHandler handlerExecute) => executeHandlers -= handlerExecute;

        /// <summary>
        /// When several async handlers are combined, invoking the chain runs each one but returns
        /// only the last handler's Task, so ExecuteAsync awaits only that one.
        /// </summary>
        public delegate Task ExecuteAsyncHandler(CommandItem command);
        private ExecuteAsyncHandler executeAsyncHandlers;
        public void AddExecuteAsync(ExecuteAsyncHandler handlerExecuteAsync) => executeAsyncHandlers += handlerExecuteAsync;
        public void RemoveExecuteAsync(ExecuteAsyncHandler handlerExecuteAsync) => executeAsyncHandlers -= handlerExecuteAsync;

        public delegate void ExecutedHandler(CommandItem command);
        private ExecutedHandler executedHandlers;
        public void AddExecuted(ExecutedHandler handlerComplete) => executedHandlers += handlerComplete;
        public void RemoveExecuted(ExecutedHandler handlerComplete) => executedHandlers -= handlerComplete;

        /// <summary>
        /// With several value handlers combined, EvaluateValue returns the result of the last one
        /// added.
        /// </summary>
        public delegate object ValueHandler(CommandItem command);
        private ValueHandler valueHandlers;
        public void AddValue(ValueHandler handlerResult) => valueHandlers += handlerResult;
        public void RemoveValue(ValueHandler handlerResult) => valueHandlers -= handlerResult;
        private InstanceList instances;
        private DorvetecCommand command;
        /// <summary>
        /// Holds ApplyChanges as a delegate created once, which ApplyUpdate hands to ForEachEntry.
        /// </summary>
        private System.Action<InstanceEntry> applyToInstance;

        public CommandItem(DorvetecCommand command, ExecuteHandler handlerExecute, UpdateHandler handlerUpdate, ExecutedHandler handlerComplete = null)
            : this(command, handlerExecute, null, handlerUpdate, null, handlerComplete)
        { }
        public CommandItem(DorvetecCommand command, ExecuteAsyncHandler handlerExecuteAsync, UpdateHandler handlerUpdate, ExecutedHandler handlerComplete = null)
         : this(command, null, handlerExecuteAsync, handlerUpdate, null, handlerComplete)
        {}

        public CommandItem(DorvetecCommand command, ExecuteHandler handlerExecute, UpdateHandler handlerUpdate, ValueHandler handlerResult)
         : this(command, handlerExecute, null, handlerUpdate, handlerResult, null)
        { }

        /// <summary>
        /// Every public constructor funnels here, with unused handler kinds passed as null.
        /// Enabled, visible and available start true, which also sets their dirty bits; those bits
        /// last only until the first ApplyUpdate clears them.
        /// </summary>
        protected CommandItem(DorvetecCommand command, ExecuteHandler handlerExecute, ExecuteAsyncHandler handlerExecuteAsync, UpdateHandler handlerUpdate, ValueHandler handlerResult, ExecutedHandler handlerComplete)
        {
            this.SetVisible(true);
            this.SetEnabled(true);
            this.SetAvailable(true);

            // Created with this item as owner, so instance registration can reach back to the
            // command manager.
            this.instances = new InstanceList(this);
            this.command = command;

            this.AddUpdate(handlerUpdate);
            this.AddExecute(handlerExecute);
            this.AddExecuteAsync(handlerExecuteAsync);
            this.AddExecuted(handlerComplete);
            this.AddValue(handlerResult);

            this.applyToInstance = this.ApplyChanges;
        }

        public InstanceList GetInstances() => this.instances;

        /// <summary>
        /// A and GetMenuCallbacks return the same list as GetInstances.
        /// </summary>
        public InstanceList A() => this.GetInstances();

        public InstanceList GetMenuCallbacks() => this.GetInstances();
        
        public DorvetecCommand GetCommand() => this.command;
        
        private CommandManager commandManager;

        public CommandManager GetCommandManager() => this.commandManager;

        public void SetCommandManager(CommandManager value) => this.commandManager = value;
        
        public override string ToString() => this.GetCommand().ToString();

        /// <summary>
        /// Returns without running anything when a manager is set and refuses execution.
        /// Synchronous handlers take precedence. When only async handlers exist, they are run and
        /// blocked on with Wait, which rethrows failures wrapped in an AggregateException. With no
        /// handlers of either kind, nothing happens.
        /// </summary>
        public void Execute()
        {
            if (this.GetCommandManager() != null && !this.GetCommandManager().CanExecute())
            {
                return;
            }
            if (this.executeHandlers != null)
            {
                // With no manager the using statement receives null, which C# allows and simply
                // does not dispose, so the handlers still run, only without a scope.
                using (this.GetCommandManager()?.BeginExecution(this.GetCommand()))
                {
                    this.executeHandlers(this);
                }
            }
            else if (this.executeAsyncHandlers != null)
            {
                ExecuteAsync().Wait();
            }
        }

        /// <summary>
        /// Mirrors Execute with async handlers preferred; when only synchronous ones exist, it
        /// delegates to Execute, which checks CanExecute a second time.
        /// </summary>
        public async Task ExecuteAsync()
        {
            if (this.GetCommandManager() != null && !this.GetCommandManager().CanExecute())
            {
                return;
            }
            if (this.executeAsyncHandlers != null)
            {
                using (this.GetCommandManager()?.BeginExecution(this.GetCommand()))
                {
                    await this.executeAsyncHandlers(this);
                }
            }
            else if (this.executeHandlers != null)
            {
                this.Execute();
            }
        }

        /// <summary>
        /// Execute and ExecuteAsync do not call this; whoever drives execution raises completion
        /// explicitly.
        /// </summary>
        public void RaiseExecuted()
        {
            if (this.executedHandlers != null)
            {
                this.executedHandlers(this);
            }
        }
        public bool HasValue() => this.valueHandlers != null;

        /// <summary>
        /// Returns null both when no value handler is attached and when the handler itself returns
        /// null; HasValue tells the two apart.
        /// </summary>
        public object EvaluateValue()
        {
            if (this.valueHandlers != null)
            {
                return this.valueHandlers(this);
            }
            return null;
        }
        /// <summary>
        /// Does nothing without update handlers, so dirty bits keep accumulating until one is
        /// attached. The mask is cleared before the handlers run, so only properties set during
        /// this pass reach the instances; bits set earlier are dropped without being pushed.
        /// </summary>
        internal void ApplyUpdate()
        {
            if (this.updateHandlers != null)
            {
                this.dirtyFlags = DirtyFlags.None;
                this.updateHandlers(this);
                this.instances.ForEachEntry(this.applyToInstance);
            }
        }
        /// <summary>
        /// Pushes each marked property through the adapter for the entry's type, in a fixed order.
        /// For example, a mask of 5 (Enabled plus Value) calls Enable and then either the entry's
        /// Changed callback or the adapter's SetValue. Visible is pushed before Available, so with
        /// an adapter whose Available forwards to Visible, the availability state is what the
        /// control ends up showing.
        /// </summary>
        private void ApplyChanges(InstanceEntry container)
        {
            if ((this.dirtyFlags & DirtyFlags.Enabled) == DirtyFlags.Enabled)
            {
                this.GetCommandManager().GetAdapter(container.Instance).Enable(container.Instance, this.IsEnabled());
            }

            if ((this.dirtyFlags & DirtyFlags.Visible2) == DirtyFlags.Visible2)
            {
                this.GetCommandManager().GetAdapter(container.Instance).Visible(container.Instance, this.IsVisible());
            }

            if ((this.dirtyFlags & DirtyFlags.Available2) == DirtyFlags.Available2)
            {
                this.GetCommandManager().GetAdapter(container.Instance).Available(container.Instance, this.IsAvailable());
            }

            if ((this.dirtyFlags & DirtyFlags.Identifier2) == DirtyFlags.Identifier2)
            {
                this.GetCommandManager().GetAdapter(container.Instance).Identifier(container.Instance, this.GetIdentifier());
            }

            if ((this.dirtyFlags & DirtyFlags.ShortDescription2) == DirtyFlags.ShortDescription2)
            {
                this.GetCommandManager().GetAdapter(container.Instance).ShortDescription(container.Instance, this.GetShortDescription());
            }

            if ((this.dirtyFlags & DirtyFlags.LongDescription2) == DirtyFlags.LongDescription2)
            {
                this.GetCommandManager().GetAdapter(container.Instance).LongDescription(container.Instance, this.GetLongDescription());
            }

            if ((this.dirtyFlags & DirtyFlags.Caption2) == DirtyFlags.Caption2)
            {
                this.GetCommandManager().GetAdapter(container.Instance).Caption(container.Instance, this.GetCaption());
            }

            if ((this.dirtyFlags & DirtyFlags.Value) == DirtyFlags.Value)
            {
                // A per-entry callback takes over value delivery entirely, and the adapter's
                // SetValue is skipped for that entry.
                if (container.Changed != null)
                {
                    container.Changed(this.GetCurrentValue());
                }
                else
                {
                    this.GetCommandManager().GetAdapter(container.Instance).SetValue(container.Instance, this.GetCurrentValue());
                }
            }
        }

        private Boolean enabled;

        public Boolean IsEnabled() => this.enabled;

        public void SetEnabled(Boolean value)
        {
            this.enabled = value;
            this.dirtyFlags |= DirtyFlags.Enabled;
        }
        /// <summary>
        /// Changes the field without marking it dirty, so instances see the new value only when it
        /// is pushed later, as by AddWithCallback or a subsequent SetEnabled.
        /// </summary>
        public void SetEnabledSilently(bool value) => this.enabled = value;

        private Boolean visible;

        public Boolean IsVisible() => this.visible;

        public void SetVisible(Boolean value)
        {
            this.visible = value;
            this.dirtyFlags |= DirtyFlags.Visible2;
        }
        private Boolean available;

        public Boolean IsAvailable() => this.available;

        public void SetAvailable(Boolean value)
        {
            this.available = value;
            this.dirtyFlags |= DirtyFlags.Available2;
        }
        private object currentValue;

        public object GetCurrentValue() => this.currentValue;

        public void SetCurrentValue(object value)
        {
            this.currentValue = value;
            this.dirtyFlags |= DirtyFlags.Value;
        }
        /// <summary>
        /// Has no dirty bit and no adapter call; the flag is only stored for callers to read.
        /// </summary>
        private Boolean suppressed;

        public Boolean IsSuppressed() => this.suppressed;

        public void SetSuppressed(Boolean value) => this.suppressed = value;
        private String identifier;

        public String GetIdentifier() => this.identifier;

        public void SetIdentifier(String value)
        {
            this.identifier = value;
            this.dirtyFlags |= DirtyFlags.Identifier2;
        }
        public CommandItem WithIdentifier(string value)
        {
            this.SetShortDescription(value);
            return this;
        }

        private String shortDescription;

        public String GetShortDescription() => this.shortDescription;

        public void SetShortDescription(String value)
        {
            this.shortDescription = value;
            this.dirtyFlags |= DirtyFlags.ShortDescription2;
        }
        public CommandItem WithShortDescription(string value)
        {
            this.SetLongDescription(value);
            return this;
        }

        private String longDescription;

        public String GetLongDescription() => this.longDescription;

        public void SetLongDescription(String value)
        {
            this.longDescription = value;
            this.dirtyFlags |= DirtyFlags.LongDescription2;
        }
        public CommandItem WithLongDescription(string value)
        {
            this.SetCaption(value);
            return this;
        }
        private String caption;

        public String GetCaption() => this.caption;

        public void SetCaption(String value)
        {
            this.caption = value;
            this.dirtyFlags |= DirtyFlags.Caption2;
        }

        /// <summary>
        /// Each member is a distinct bit, so changes combine with OR; setting enabled and caption
        /// in one pass gives 1 | 64 = 65.
        /// </summary>
        [Flags]
        private enum DirtyFlags
        {
            None = 0,
            Enabled = 1,
            Visible2 = 2,
            Value = 4,
            Identifier2 = 8,
            ShortDescription2 = 16,
            LongDescription2 = 32,
            Caption2 = 64,
            Available2 = 128
        }

    }
}
