/*
 * Keeps undo and redo history as two stacks of entries, each pairing an action with view states
 * read from the project controller; Undo2 and Redo move entries between the stacks. Execute runs
 * an action and pushes it, while Record pushes one that has already run. While a group is open,
 * through BeginGroup or a scope from CreateScope, executed actions are queued and recorded ones
 * are collected. Closing the outermost group turns them into a single entry, usually a
 * CompositeCommand. A flag marks when an action is running, and the update lock's callback wipes
 * both stacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Adapters;
using App.ResourceLocations;
using App.Support2;

namespace Commands
{
    /// <summary>
    /// This class manages a collection of commands so that they can be "undone" and "redone".
    /// </summary>
    internal sealed class UndoManager : IDisposable
    {
        /// <summary>
        /// A scope that collects changes into one command, with the option to cancel them.
        /// </summary>
        public interface IUndoScope : IDisposable
        {
            /// <summary>
            /// Cancel/abort the undo/redo operation.
            /// </summary>
            void Cancel();
        }

        /// <summary>
        /// Callback that writes a value onto a target; ValueChangeCommand uses it for both Do and
        /// Undo.
        /// </summary>
        public delegate void ValueSetter<TValue, TTarget>(TTarget target, TValue value);

        /// <summary>
        /// UndoText fills these three formats, and RedoText fills the redo formats below, with the
        /// top entry's text as argument {0}.
        /// </summary>
        private static String undoNoneFormat = LocalizedStrings.UndoNone();

        private static String undoOneFormat = LocalizedStrings.UndoOne();

        private static String undoMultipleFormat = LocalizedStrings.UndoMultiple();

        private static String redoNoneFormat = LocalizedStrings.Kr();

        private static String redoOneFormat = LocalizedStrings.KS();

        private static String redoMultipleFormat = LocalizedStrings.KR();

        private ProjectController projectController;

        /// <summary>
        /// The top of undoStack is the next action to undo. Execute and Record both clear
        /// redoStack, so any new action drops the redo path.
        /// </summary>
        private Stack<HistoryEntry> undoStack = new Stack<HistoryEntry>();

        private Stack<HistoryEntry> redoStack = new Stack<HistoryEntry>();

        /// <summary>
        /// Actions passed to Execute while a group is open; they have not run yet and only run when
        /// the outermost group ends.
        /// </summary>
        private List<IUndoableAction> pendingCommands = new List<IUndoableAction>();

        /// <summary>
        /// Actions passed to Record while a group is open; they already ran and come first in the
        /// composite.
        /// </summary>
        private List<IUndoableAction> recordedCommands = new List<IUndoableAction>();

        /// <summary>
        /// True while Execute, Undo2 or Redo is running an action inside a ReentrancyScope; callers
        /// read it through IsExecuting.
        /// </summary>
        private bool isExecuting;

        /// <summary>
        /// Holds the localized undone or redone text after Undo2 or Redo; Execute and Record reset
        /// it to null.
        /// </summary>
        private String lastActionDescription;

        /// <summary>
        /// Backing delegate for Changed, updated through compare-exchange loops.
        /// </summary>
        private EventHandler changed;

        /// <summary>
        /// Count of open groups; only the EndGroup or CancelGroup that brings it to zero acts on
        /// the queued lists.
        /// </summary>
        private int groupDepth;

        /// <summary>
        /// CanUndo, CanRedo and IsLocked all read its A(); OnLockCallback, passed in here, clears
        /// both stacks when the lock calls it.
        /// </summary>
        private readonly UpdateLock updateLock;

        private Resources.ILogSink logSink;

        /// <summary>
        /// Without a controller no view states are read or applied, and without a sink nothing is
        /// logged.
        /// </summary>
        public UndoManager() : this((ProjectController)null, (Resources.ILogSink)null)
        {
        }

        public UndoManager(ProjectController controller, Resources.ILogSink sink)
        {
            projectController = controller;
            logSink = sink;
            updateLock = new UpdateLock(OnLockCallback);
        }

        /// <summary>
        /// Perform a command and add onto the undo/redo stack.
        /// </summary>
        public void Execute(IUndoableAction command)
        {
            // The grouping check comes before the null check, so a null action can be queued and
            // fails only when the group later runs it.
            if (IsGrouping())
            {
                pendingCommands.Add(command);
                return;
            }
            if (command == null)
            {
                throw new ArgumentException();
            }
            // A new action ends the redo path; each dropped entry disposes its action.
            ClearRedoStack();
            Object undoStateBefore = null;
            Object undoStateAfter = null;
            if (projectController != null)
            {
                // The view before the action runs; Undo2 applies it again.
                projectController.GetCurrentView(out undoStateBefore, out undoStateAfter);
            }
            using (BeginExecuting())
            {
                try
                {
                    // The finally block pushes the entry even if Do throws, so a partly applied
                    // action stays undoable; the exception still propagates and skips logging and
                    // Changed.
                    command.Do();
                }
                finally
                {
                    Object redoStateBefore = null;
                    Object redoStateAfter = null;
                    if (projectController != null)
                    {
                        // The view after the action runs; Redo applies it again.
                        projectController.GetCurrentView(out redoStateBefore, out redoStateAfter);
                    }
                    undoStack.Push(new HistoryEntry(command, undoStateBefore, undoStateAfter, redoStateBefore, redoStateAfter));
                }
            }
            LogAction(command.ToString());
            RaiseChanged();
            // Clears any undone or redone text, since the latest step is now a new action.
            SetDescription((String)null);
        }

        /// <summary>
        /// Undo the last command on the undo stack.
        /// </summary>
        public void Undo2()
        {
            // An open group is abandoned rather than committed; CancelGroup lowers the depth by
            // one only, so a nested group stays open.
            if (IsGrouping())
            {
                CancelGroup();
            }
            // Pop throws InvalidOperationException when the stack is empty; CanUndo reports that
            // case beforehand.
            HistoryEntry value = undoStack.Pop();
            using (BeginExecuting())
            {
                try
                {
                    value.Command.Undo();
                    if (projectController != null)
                    {
                        // Returns to the view captured just before the action first ran.
                        projectController.ApplyViewType(value.UndoStateBefore, value.UndoStateAfter);
                    }
                    SetDescription(String.Format(LocalizedStrings.ActionUndone(), value.Command.ToString()));
                }
                finally
                {
                    // Pushed in the finally block, so the entry moves to the redo stack and is
                    // kept even when Undo throws.
                    redoStack.Push(value);
                }
            }
            LogAction(String.Format("UNDO: {0}", value.Command.ToString()));
            RaiseChanged();
        }

        /// <summary>
        /// Redo the next action on the redo stack.
        /// </summary>
        public void Redo()
        {
            if (IsGrouping())
            {
                CancelGroup();
            }
            // Pop throws InvalidOperationException when the redo stack is empty; CanRedo reports
            // that case.
            HistoryEntry value = redoStack.Pop();
            using (BeginExecuting())
            {
                try
                {
                    value.Command.Do();
                    if (projectController != null)
                    {
                        // Returns to the view captured just after the action first ran.
                        projectController.ApplyViewType(value.RedoStateBefore, value.RedoStateAfter);
                    }
                    SetDescription(String.Format(LocalizedStrings.ActionRedone(), value.Command.ToString()));
                }
                finally
                {
                    undoStack.Push(value);
                }
            }
            LogAction(String.Format("REDO: {0}", value.Command.ToString()));
            RaiseChanged();
        }

        /// <summary>
        /// Checks if an undo operation is possible, (i.e. there is a command on the undo stack)
        /// </summary>
        public bool CanUndo()
        {
            // Also false when the top action implements ICommandState and reports it cannot
            // execute; only the top entry is checked.
            return !updateLock.A() && undoStack.Count > 0 && undoStack.Peek().CanExecuteCommand();
        }

        /// <summary>
        /// Checks if a redo operation is possible.
        /// </summary>
        public bool CanRedo()
        {
            return !updateLock.A() && redoStack.Count > 0 && redoStack.Peek().CanExecuteCommand();
        }

        /// <summary>
        /// Get a description for what the next undo command will be.
        /// </summary>
        public String UndoText()
        {
            String format = undoNoneFormat;
            String commandText = String.Empty;
            if (undoStack.Count > 0)
            {
                commandText = undoStack.Peek().Command.ToString();
                // Multi-line text, e.g. a mixed-type CompositeCommand giving "Move" and "Delete"
                // on two lines, selects the multiple format; an empty stack fills the none format
                // with an empty string.
                format = (commandText.Contains(Environment.NewLine) ? undoMultipleFormat : undoOneFormat);
            }
            return String.Format(format, commandText);
        }

        /// <summary>
        /// Get a description of the next redo command.
        /// </summary>
        public String RedoText()
        {
            String format = redoNoneFormat;
            String commandText = String.Empty;
            if (redoStack.Count > 0)
            {
                commandText = redoStack.Peek().Command.ToString();
                // Same choice as UndoText, made against the top of the redo stack.
                format = (commandText.Contains(Environment.NewLine) ? redoMultipleFormat : redoOneFormat);
            }
            return String.Format(format, commandText);
        }

        /// <summary>
        /// Checks if a command is currently being performed, undone or redone.
        /// </summary>
        public bool IsExecuting()
        {
            return isExecuting;
        }

        internal void SetExecuting(bool executing)
        {
            isExecuting = executing;
        }

        /// <summary>
        /// Get the description of the last undo or redo action.
        /// </summary>
        public String Description()
        {
            // A null description, after any Execute or Record, reads as an empty string.
            if (lastActionDescription == null)
            {
                return String.Empty;
            }
            return lastActionDescription;
        }

        private void SetDescription(String text)
        {
            lastActionDescription = text;
        }

        /// <summary>
        /// Add a command, that has already been performed, to the undo/redo stack.
        /// </summary>
        public void Record(IUndoableAction command, Object viewBefore = null, Object viewAfter = null)
        {
            if (IsGrouping())
            {
                // At depth one, EndGroup pushes the queued and collected actions as one entry,
                // this action is then pushed as its own entry above it, and a new group opens.
                if (pendingCommands.Count > 0)
                {
                    // At deeper nesting each recursive Record lowers the depth again, until the
                    // outermost group commits; every level is then reopened.
                    EndGroup((Func<IDisposable>)null, (Func<IDisposable>)null, (String)null);
                    Record(command, (Object)null, (Object)null);
                    BeginGroup();
                }
                else
                {
                    // With nothing queued, the command joins the open group.
                    recordedCommands.Add(command);
                }
            }
            else
            {
                // A recorded action also ends the redo path.
                ClearRedoStack();
                Object redoStateBefore = null;
                Object redoStateAfter = null;
                if (projectController != null)
                {
                    projectController.GetCurrentView(out redoStateBefore, out redoStateAfter);
                }
                // The before and after views come from the caller because the action already ran;
                // the redo states are the view as it is now.
                undoStack.Push(new HistoryEntry(command, viewBefore, viewAfter, redoStateBefore, redoStateAfter));
                LogAction(command.ToString());
            }
            // Changed is raised even when the action was only collected into an open group.
            RaiseChanged();
            SetDescription((String)null);
        }

        /// <summary>
        /// Perform a value change and add it to the undo/redo stack.
        /// </summary>
        public void ChangeValue<P, T>(T target, String propertyName, P oldValue, P newValue, ValueSetter<P, T> setter)
        {
            // Equal values create no history entry: setting 5 to 5, or null to null, does nothing.
            if (!EqualityComparer<P>.Default.Equals(newValue, oldValue))
            {
                Execute((IUndoableAction)new ValueChangeCommand<P, T>(target, propertyName, oldValue, newValue, setter));
            }
        }

        /// <summary>
        /// Raised when the undo/redo state changes.
        /// </summary>
        public event EventHandler Changed
        {
            // Lock-free add: combine with the snapshot, then retry if another thread replaced the
            // delegate in between; remove works the same way.
            add
            {
                EventHandler current = changed;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref changed, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                EventHandler current = changed;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref changed, remaining, previous);
                }
                while (current != previous);
            }
        }

        private void RaiseChanged()
        {
            // Handlers run synchronously on the calling thread, after the stacks have been
            // updated.
            if (changed != null)
            {
                changed(this, EventArgs.Empty);
            }
        }

        private void LogAction(String text)
        {
            if (logSink != null)
            {
                // With a dispatcher present, the active command is prefixed: "[cmd] UNDO: Set
                // Breakpoint", where cmd is what GetActiveCommand returns.
                if (projectController != null && projectController.GetCommandDispatcher() != null)
                {
                    logSink.LogMessage($"[{projectController.GetCommandDispatcher().GetActiveCommand()}] {text}");
                }
                else
                {
                    logSink.LogMessage(text);
                }
            }
        }

        /// <summary>
        /// Checks if the stack is busy collecting operations into a batch to make one command.
        /// </summary>
        public bool IsGrouping()
        {
            return groupDepth > 0;
        }

        /// <summary>
        /// Starts collecting operations into a batch to make one command.
        /// </summary>
        public void BeginGroup()
        {
            groupDepth++;
        }

        /// <summary>
        /// Collapse the current operations into one batch to make one command.
        /// </summary>
        public void EndGroup(Func<IDisposable> executeScope = null, Func<IDisposable> commandScope = null, String description = null)
        {
            // A call with no group open does nothing.
            if (groupDepth > 0)
            {
                groupDepth--;
                // Only the outermost end commits, and an empty group leaves no entry.
                if (!IsGrouping() && (pendingCommands.Count > 0 || recordedCommands.Count > 0))
                {
                    try
                    {
                        using (executeScope?.Invoke())
                        {
                            // A lone executed action goes through Execute without wrapping, so it
                            // keeps its own text and its view states.
                            if (pendingCommands.Count == 1 && recordedCommands.Count == 0)
                            {
                                Execute(pendingCommands[0]);
                            }
                            else if (pendingCommands.Count > 0 || recordedCommands.Count > 0)
                            {
                                // Queued actions run now, in order; recorded ones have already
                                // run. The composite lists recorded actions before queued ones, so
                                // its Undo reverses the queued actions first.
                                pendingCommands.ForEach(delegate (IUndoableAction command)
                                {
                                    command.Do();
                                });
                                // The composite uses commandScope, or executeScope when
                                // commandScope is null, for its later runs. Depth is zero here, so
                                // Record pushes at once, with no before-view stored.
                                Record(new CompositeCommand(recordedCommands.Concat(pendingCommands).ToList(), description, commandScope ?? executeScope), (Object)null, (Object)null);
                            }
                        }
                    }
                    finally
                    {
                        // Both lists are replaced even if an action throws, so a failed group does
                        // not carry its actions into the next one.
                        pendingCommands = new List<IUndoableAction>();
                        recordedCommands = new List<IUndoableAction>();
                    }
                }
            }
        }

        /// <summary>
        /// Abandon the current operations into one batch to make one command.
        /// </summary>
        public void CancelGroup()
        {
            if (groupDepth > 0)
            {
                groupDepth--;
                // Only the outermost cancel discards the lists; queued actions never ran, but
                // recorded ones already did and are not undone here.
                if (!IsGrouping())
                {
                    pendingCommands = new List<IUndoableAction>();
                    recordedCommands = new List<IUndoableAction>();
                }
            }
        }

        /// <summary>
        /// Create a temporary state that can either be committed to the stack or cancelled.
        /// </summary>
        public IUndoScope CreateScope(Func<IDisposable> scopeFactory = null, String description = null)
        {
            // The group opens now and closes when the returned scope is disposed, so it suits a
            // using block.
            return new UndoScope(this, scopeFactory, description);
        }

        /// <summary>
        /// Give me the last command in the queue.
        /// </summary>
        public IUndoableAction GetLastCommand()
        {
            // Looks only at the open group's lists, not the stacks, and queued actions win over
            // recorded ones; once a group has committed or been cancelled at depth zero, the
            // result is null.
            if (pendingCommands.Count > 0)
            {
                return pendingCommands[pendingCommands.Count - 1];
            }
            if (recordedCommands.Count > 0)
            {
                return recordedCommands[recordedCommands.Count - 1];
            }
            return null;
        }

        private IDisposable BeginExecuting()
        {
            // The flag is a plain bool, so nested scopes are not counted and the first disposal
            // clears it.
            return new ReentrancyScope(this);
        }

        private void ClearUndoStack()
        {
            // Each entry disposes its action, if the action is IDisposable, before the stack is
            // emptied.
            foreach (HistoryEntry entry in undoStack)
            {
                entry.Dispose();
            }
            undoStack.Clear();
        }

        private void ClearRedoStack()
        {
            foreach (HistoryEntry entry in redoStack)
            {
                entry.Dispose();
            }
            redoStack.Clear();
        }

        /// <summary>
        /// Clears the stack
        /// </summary>
        internal void Clear()
        {
            ClearUndoStack();
            ClearRedoStack();
        }

        /// <summary>
        /// Get a disposable lock that will stop access to the UndoRedoManager
        /// </summary>
        internal IDisposable EnterLock()
        {
            return (IDisposable)updateLock.b();
        }

        internal bool IsLocked()
        {
            return updateLock.A();
        }

        private void ClearHistory()
        {
            Clear();
        }

        public IEnumerable<IUndoableAction> UndoCommands()
        {
            // Lazily enumerates from the top, most recent action first, so the result reflects the
            // stack at the time it is iterated.
            return undoStack.Select((HistoryEntry entry) => entry.Command);
        }

        public IUndoableAction CurrentCommand()
        {
            if (undoStack.Count > 0)
            {
                return undoStack.Peek().Command;
            }
            return null;
        }

        public void Dispose()
        {
            // Disposing the manager disposes every stored action through Clear.
            Clear();
        }

        private void OnLockCallback()
        {
            ClearHistory();
        }

        #region Other names

        // The operations above under the other names their callers use.

        public void Enqueue(IUndoableAction command) => Execute(command);

        public void Do(IUndoableAction command) => Execute(command);

        public void AddChange(IUndoableAction command) => Execute(command);

        public void AddAction(IUndoableAction command) => Execute(command);

        /// <summary>
        /// These overloads record an action that has already run, with the caller's view states,
        /// instead of running it.
        /// </summary>
        public void Enqueue(IUndoableAction command, Object viewBefore, Object viewAfter) => Record(command, viewBefore, viewAfter);

        public void Execute(IUndoableAction command, Object viewBefore, Object viewAfter) => Record(command, viewBefore, viewAfter);

        public IUndoScope Begin(Func<IDisposable> scopeFactory, String description) => CreateScope(scopeFactory, description);

        public IUndoScope BeginBatch(Func<IDisposable> scopeFactory, String description) => CreateScope(scopeFactory, description);

        #endregion

        #region Nested Types

        /// <summary>
        /// Do writes newValue and Undo writes oldValue through the setter; the target's current
        /// value is never read.
        /// </summary>
        private class ValueChangeCommand<TValue, TTarget> : IUndoableAction
        {
            private TValue newValue;

            private TValue oldValue;

            private TTarget target;

            private String propertyName;

            private ValueSetter<TValue, TTarget> setter;

            public ValueChangeCommand(TTarget target, String propertyName, TValue oldValue, TValue newValue, ValueSetter<TValue, TTarget> setter)
            {
                this.target = target;
                this.propertyName = propertyName;
                this.setter = setter;
                this.oldValue = oldValue;
                this.newValue = newValue;
            }

            public void Do()
            {
                setter(target, newValue);
            }

            public void Undo()
            {
                setter(target, oldValue);
            }

            public override String ToString()
            {
                String text = ((oldValue != null) ? oldValue.ToString() : LocalizedStrings.NoValueText());
                String text2 = ((newValue != null) ? newValue.ToString() : LocalizedStrings.NoValueText());
                String format = LocalizedStrings.ChangePropertyValueFromTo();
                // The second slot always receives the literal "object", and a null value shows the
                // localized no-value text.
                return String.Format(format, propertyName, "object", text, text2);
            }
        }

        /// <summary>
        /// Opens a group when constructed. Dispose commits the group through EndGroup, with
        /// scopeFactory wrapped around the run, unless Cancel ran first.
        /// </summary>
        private class UndoScope : IUndoScope, IDisposable
        {
            private readonly UndoManager manager;

            private readonly Func<IDisposable> scopeFactory;

            private readonly String description;

            private bool cancelled;

            public UndoScope(UndoManager manager, Func<IDisposable> scopeFactory, String description = null)
            {
                this.manager = manager;
                this.scopeFactory = scopeFactory;
                this.description = description;
                this.manager.BeginGroup();
            }

            public void Dispose()
            {
                if (!cancelled)
                {
                    // A null commandScope makes the composite reuse scopeFactory for its later
                    // undo and redo runs.
                    manager.EndGroup(scopeFactory, (Func<IDisposable>)null, description);
                }
            }

            public void Cancel()
            {
                manager.CancelGroup();
                // Set after cancelling, so the following Dispose does not end a group a second
                // time.
                cancelled = true;
            }
        }

        /// <summary>
        /// Pairs an action with two pairs of view states: the ones read before it ran, applied on
        /// undo, and the ones read after, applied on redo.
        /// </summary>
        private class HistoryEntry : IDisposable
        {
            private IUndoableAction command;

            private Object undoStateBefore;

            private Object undoStateAfter;

            private Object redoStateBefore;

            private Object redoStateAfter;

            internal HistoryEntry(IUndoableAction command, Object undoStateBefore, Object undoStateAfter, Object redoStateBefore, Object redoStateAfter)
            {
                Command = command;
                UndoStateBefore = undoStateBefore;
                UndoStateAfter = undoStateAfter;
                RedoStateBefore = redoStateBefore;
                RedoStateAfter = redoStateAfter;
            }

            internal IUndoableAction Command
            {
                get
                {
                    return command;
                }
                set
                {
                    command = value;
                }
            }

            internal Object UndoStateBefore
            {
                get
                {
                    return undoStateBefore;
                }
                set
                {
                    undoStateBefore = value;
                }
            }

            internal Object UndoStateAfter
            {
                get
                {
                    return undoStateAfter;
                }
                set
                {
                    undoStateAfter = value;
                }
            }

            internal Object RedoStateBefore
            {
                get
                {
                    return redoStateBefore;
                }
                set
                {
                    redoStateBefore = value;
                }
            }

            internal Object RedoStateAfter
            {
                get
                {
                    return redoStateAfter;
                }
                set
                {
                    redoStateAfter = value;
                }
            }

            internal Boolean CanExecuteCommand()
            {
                ICommandState state = Command as ICommandState;
                // Actions that do not implement ICommandState always count as executable.
                return state == null || state.CanExecute;
            }

            /// <summary>
            /// Mops up partial commands
            /// </summary>
            public void Dispose()
            {
                IDisposable disposable = Command as IDisposable;
                disposable?.Dispose();
            }
        }

        /// <summary>
        /// Sets the flag when created and clears it when disposed, giving Execute, Undo2 and Redo a
        /// flag scoped by using.
        /// </summary>
        private class ReentrancyScope : IDisposable
        {
            private UndoManager manager;

            internal ReentrancyScope(UndoManager manager)
            {
                this.manager = manager;
                this.manager.SetExecuting(executing: true);
            }

            public void Dispose()
            {
                manager.SetExecuting(executing: false);
            }
        }

        #endregion
    }
}
