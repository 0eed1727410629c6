/*
 * Connects one Experiment2 to its design view, the message log and the undo stack. The constructor
 * subscribes to the experiment's run events, turns them into timestamped log lines and host
 * notifications, and hands them to any registered message listeners. Selection is kept in four
 * typed fields: SelectItem, SelectObject and OnSelectionChanged fill them, and GetSelectedObject
 * reads them back in a fixed priority order. A saved design layout is held in _experimentDesign
 * until a selection panel exists, then applied once through UpdateSelectionPanel. Two nested
 * undoable commands copy control values between a scenario and the model, using snapshots taken
 * when each command is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Xml;
using AddInContexts;
using App.Definitions;
using App.Diagnostics;
using App.Drawing;
using App.Edits;
using App.Experimentation;
using App.Facility;
using App.ListViews;
using App.Model;
using App.Properties;
using App.ResourceLocations;
using App.Support;
using App.Tables;
using App.ViewStates;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using Engine;
using Parsing;
using Presentation;
using PropertyGrid;
using Dorvetec.Containers;
using GalteZa;
using ValueProviders;
using App.Support2;
using InventoryControlDescriptor = App.Inventory.ExperimentControlDescriptor;
using ConstraintControlDescriptor = Constraints.ExperimentControlDescriptor;
using ExperimentResponse = global::AddInRegistry.ExperimentResponse;
using ExperimentControl = global::AddInRegistry.ExperimentControl;
using ExperimentConstraint = global::AddInRegistry.ExperimentConstraint;
using ResultsResetEventArgs = global::App.Diagnostics.ExperimentStateChangedEventArgs;

namespace App.Adapters2
{
    /// <summary>
    /// Acts as the selection provider and view-state persister for one experiment's design view.
    /// The IDisposable side removes only the project selection callback; experiment events stay
    /// attached until DetachExperiment is called.
    /// </summary>
    internal sealed class ExperimentManager : ISelectionProvider, IViewPersistable, IDisposable
    {
        /// <summary>
        /// Binding list that the design grid edits. It is always a ControlBindingList, so
        /// DetachExperiment can cast it back to reach its own event unhooking.
        /// </summary>
        private IBindingList _data;
        /// <summary>
        /// Set by RunStarted and cleared by RunCompleted. Experiment_ScenarioEnded passes it to the
        /// passive notification.
        /// </summary>
        private bool _experimentIsRunning;
        /// <summary>
        /// Status messages longer than this many characters are wrapped and sent as several log
        /// lines by Experiment_StatusChanged.
        /// </summary>
        private const int STATUS_MESSAGE_MAX_LENGTH = 200;
        private Experiment2 _experiment;
        private readonly ProjectController _app;
        private IViewCommands _selectionPanel;
        /// <summary>
        /// Layout read from XML while no selection panel was attached. UpdateSelectionPanel applies
        /// it once and then sets it back to null.
        /// </summary>
        private TableLayout _experimentDesign;
        /// <summary>
        /// Editor that receives raw lines through ApplyEditorLines. It stays null until
        /// SetDesignEditor is called.
        /// </summary>
        private ExperimentResponseSource _designEditor;
        /// <summary>
        /// At most one of the four selection fields is meant to drive GetSelectedObject. That
        /// method checks controls, then responses, then constraints, then the scenario, and falls
        /// back to the experiment.
        /// </summary>
        private ExperimentControl _selectedControls;
        private ExperimentResponse _selectedResponses;
        private ExperimentConstraint _selectedConstraints;
        private ExperimentScenario _selectedScenario;
        /// <summary>
        /// Multicast listener delegate. AddMessageListener and RemoveMessageListener change it with
        /// a compare-and-swap loop instead of a lock.
        /// </summary>
        private Action<string> _statusMessageHandler;

        /// <summary>
        /// Registers this manager for project-wide selection changes and wraps the experiment in a
        /// ControlBindingList. It then subscribes to every run, replication, status, warning and
        /// results-reset event that DetachExperiment later removes.
        /// </summary>
        public ExperimentManager(ProjectController app, Experiment2 experiment)
        {
            _app = app;
            // The delegate created here is matched by an equivalent one in Dispose, which uses the
            // same method on the same instance.
            _app.AddSelectionChanged(new Action<IGridObject>(OnSelectionChanged));
            _experiment = experiment;
            _data = new ControlBindingList(_experiment, _app);
            _experiment.RunStarted += Experiment_RunStarted;
            _experiment.ReplicationStarted += Experiment_ReplicationStarted;
            _experiment.ReplicationEnded += Experiment_ReplicationEnded;
            _experiment.ScenarioEnded += Experiment_ScenarioEnded;
            _experiment.AddStateHandler(new EventHandler<ProgressStatus>(Experiment_StatusChanged));
            _experiment.RunCompleted += Experiment_RunCompleted;
            _experiment.AddStateHandler(new EventHandler<Experiment2.ExperimentEntry>(Experiment_Warning));
            _experiment.AddStateHandler(new EventHandler<ResultsResetEventArgs>(Experiment_ResultsReset));
        }

        /// <summary>
        /// Undoes only the selection subscription made in the constructor. Experiment events are
        /// left attached on purpose, as the doc comment on DetachExperiment explains.
        /// </summary>
        public void Dispose()
        {
            _app.RemoveSelectionChanged(new Action<IGridObject>(OnSelectionChanged));
        }

        /// <summary>
        /// Lets go of the experiment's events when the design item is destroyed; a closed view keeps
        /// them, as it opens again on this manager.
        /// </summary>
        internal void DetachExperiment()
        {
            // Each unsubscription mirrors a subscription in the constructor. The binding list's
            // own run handlers are removed at the end, so editing is no longer toggled by runs.
            _experiment.RunStarted -= Experiment_RunStarted;
            _experiment.ReplicationStarted -= Experiment_ReplicationStarted;
            _experiment.ReplicationEnded -= Experiment_ReplicationEnded;
            _experiment.ScenarioEnded -= Experiment_ScenarioEnded;
            _experiment.RemoveStateHandler(new EventHandler<ProgressStatus>(Experiment_StatusChanged));
            _experiment.RunCompleted -= Experiment_RunCompleted;
            _experiment.RemoveStateHandler(new EventHandler<Experiment2.ExperimentEntry>(Experiment_Warning));
            _experiment.RemoveStateHandler(new EventHandler<ResultsResetEventArgs>(Experiment_ResultsReset));
            (_data as ControlBindingList)?.DetachExperiment(_experiment);
        }

        /// <summary>
        /// Called when the project selection changes. It sorts the item into the typed selection
        /// fields, and the selection panel gets the item's instance name with a suffix naming its
        /// kind.
        /// </summary>
        private void OnSelectionChanged(IGridObject item)
        {
            // With no design view attached, the selection fields are left unchanged.
            if (_selectionPanel == null)
            {
                return;
            }
            // The suffix stays null for an item of any other kind, and the concatenation below
            // then yields the bare instance name.
            string suffix = null;
            _selectedControls = item as ExperimentControl;
            _selectedResponses = item as ExperimentResponse;
            _selectedConstraints = item as ExperimentConstraint;
            _selectedScenario = item as ExperimentScenario;
            if (_selectedControls != null)
            {
                suffix = "_ExperimentControl";
            }
            else if (_selectedResponses != null)
            {
                suffix = "_ExperimentResponse";
            }
            else if (_selectedConstraints != null)
            {
                suffix = "_ExperimentConstraint";
            }
            // A null item or a scenario clears the grid selection with an empty string, because
            // scenarios are shown through SelectScenario instead. Example: a control named "Speed"
            // becomes "Speed_ExperimentControl".
            _selectionPanel.SelectGridObject(item == null || _selectedScenario != null ? string.Empty : item.GetGridObjectInstanceName() + suffix);
        }

        /// <summary>
        /// Forwards run progress listeners straight to the experiment's RunProgressChanged event.
        /// </summary>
        public void AddExperimentHandler(EventHandler<RunProgressChangedEventArgs> handler)
        {
            _experiment.RunProgressChanged += handler;
        }

        public void RemoveExperimentHandler(EventHandler<RunProgressChangedEventArgs> handler)
        {
            _experiment.RunProgressChanged -= handler;
        }

        private ExportSettings GetEngine()
        {
            return _app.GetEngine();
        }

        /// <summary>
        /// Marks the run as active and opens the "ExperimentRun" usage feature.
        /// Experiment_RunCompleted closes it again.
        /// </summary>
        private void Experiment_RunStarted(object sender, RunStartedEventArgs e)
        {
            _experimentIsRunning = true;
            GetEngine().GetUsageTracker().FeatureStart("ExperimentRun");
        }

        private void Experiment_ReplicationStarted(object sender, ReplicationStartedEventArgs e)
        {
        }

        /// <summary>
        /// Puts a tab at the start of the text and after every "\n". Example: "a\nb" becomes "\ta",
        /// a newline, then "\tb".
        /// </summary>
        private static string Indent(string text)
        {
            return "\t" + text.Replace("\n", Environment.NewLine + "\t");
        }

        /// <summary>
        /// Chooses a localized format by end state and fills it with experiment name, scenario
        /// name, replication number, end simulation time, runtime in seconds and the optional error
        /// text. A state outside the three cases leaves the format empty, so an empty message is
        /// sent.
        /// </summary>
        private void Experiment_ReplicationEnded(object sender, ReplicationEndedEventArgs e)
        {
            string format = string.Empty;
            switch (e.ReplicationEndedState)
            {
                case ExperimentationStatus.Completed:
                    format = LocalizedStrings.ReplicationCompletedMessage();
                    break;
                case ExperimentationStatus.Canceled:
                    format = LocalizedStrings.ReplicationCanceledMessage();
                    break;
                case ExperimentationStatus.Failed:
                    format = LocalizedStrings.ReplicationErrorMessage();
                    break;
            }
            string errorMessage = e.ErrorMessage;
            // The error text is indented and followed by a newline. When there is no error, null
            // is passed to string.Format, which prints it as nothing.
            if (errorMessage != null)
            {
                errorMessage = Indent(errorMessage) + Environment.NewLine;
            }
            SendExperimentMessage(string.Format(format, e.Scenario.Experiment.Name, e.Scenario.Name, e.ReplicationNumber, e.EndingSimulationTime, e.ActualRuntimeInSeconds, errorMessage));
        }

        /// <summary>
        /// Shows a passive host notification with the scenario name, the replications completed and
        /// the model and experiment names. It is skipped when there is no host window.
        /// </summary>
        private void Experiment_ScenarioEnded(object sender, ScenarioEndedEventArgs e)
        {
            if (_app != null && _app.GetHostWindow() != null)
            {
                string title = e.Scenario.Name;
                string message = string.Format("Completed running {0} replications.", e.Scenario.ReplicationsCompleted);
                string details = string.Format("Model \"{0}\", Experiment \"{1}\"", e.Scenario.Experiment.Model.Name, e.Scenario.Experiment.Name);
                string time = string.Format("Completed at time {0}", DateTime.Now.ToShortTimeString());
                _app.GetHostWindow().NotifyInformationPassive(title, message, details, time, _experimentIsRunning);
            }
        }

        /// <summary>
        /// Logs a progress status message with a timestamp. Messages longer than
        /// STATUS_MESSAGE_MAX_LENGTH are wrapped, and every line after the first gets a leading tab
        /// and its own timestamp.
        /// </summary>
        private void Experiment_StatusChanged(object sender, ProgressStatus e)
        {
            string message = e.GetMessage();
            if (message.Length > STATUS_MESSAGE_MAX_LENGTH)
            {
                // Example: if Wrap returns three pieces for a 450-character message, three
                // timestamped lines are sent, and the last two start with a tab.
                List<string> lines = CsvEscaping.Wrap(message, STATUS_MESSAGE_MAX_LENGTH);
                SendTimestampedMessage(lines[0]);
                for (int i = 1; i < lines.Count; i++)
                {
                    SendTimestampedMessage("\t" + lines[i]);
                }
                return;
            }
            SendTimestampedMessage(message);
        }

        /// <summary>
        /// Prefixes the message with the local short time in square brackets before it goes to the
        /// log and the listeners.
        /// </summary>
        private void SendTimestampedMessage(string message)
        {
            SendExperimentMessage(string.Format("[{0}] {1}", DateTime.Now.ToShortTimeString(), message));
        }

        /// <summary>
        /// Reports how a run ended, then clears the running flag and ends the usage feature that
        /// RunStarted began. This happens whether the run failed, was canceled or completed.
        /// </summary>
        private void Experiment_RunCompleted(object sender, RunCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                string errorText = e.Error.Message;
                // An AggregateException wraps several failures. Each inner message goes on its own
                // line in place of the aggregate's outer message.
                AggregateException aggregate = e.Error as AggregateException;
                if (aggregate != null && aggregate.InnerExceptions != null)
                {
                    errorText = string.Join(Environment.NewLine, aggregate.InnerExceptions.Select(ex => ex.Message));
                }
                // An error is shown in the host window and also written to the experiment log.
                _app.GetHostWindow().NotifyError(string.Format(LocalizedStrings.RunErrored, errorText), false);
                SendExperimentMessage(string.Format(LocalizedStrings.RunErrored, errorText));
            }
            else
            {
                // An optional message from the run is logged before the canceled or completed
                // summary, which reports the total run time in seconds.
                if (!string.IsNullOrWhiteSpace(e.Message))
                {
                    SendExperimentMessage(e.Message);
                }
                SendExperimentMessage(string.Format(e.Cancelled ? LocalizedStrings.RunCanceledMessage() : LocalizedStrings.RunCompletedMessage(), e.TotalRunTime.TotalSeconds));
            }
            _experimentIsRunning = false;
            GetEngine().GetUsageTracker().FeatureEnd("ExperimentRun");
        }

        /// <summary>
        /// Writes a warning header line, then the indented heading and content when they are not
        /// empty, and ends with a blank line that separates entries.
        /// </summary>
        private void Experiment_Warning(object sender, Experiment2.ExperimentEntry e)
        {
            SendExperimentMessage(string.Format("Warning from scenario '{0}' replication {1} at time {2}", e.GetTime(), e.GetIndex(), ((WarningEventArgs)e).GetTime()));
            if (!string.IsNullOrEmpty(e.GetHeading()))
            {
                SendExperimentMessage(Indent(e.GetHeading()));
            }
            if (!string.IsNullOrEmpty(e.GetContent()))
            {
                SendExperimentMessage(Indent(e.GetContent()));
            }
            SendExperimentMessage(string.Empty);
        }

        /// <summary>
        /// Lets the user decide whether a control change may reset existing results. The answer is
        /// stored in e.Proceed for the experiment to act on.
        /// </summary>
        private void Experiment_ResultsReset(object sender, ResultsResetEventArgs e)
        {
            e.Proceed = _app.GetHostWindow().AskYesNoQuestion(LocalizedStrings.WarningChangesToControlWillResetResults());
        }

        public IBindingList GetControlList()
        {
            return _data;
        }

        /// <summary>
        /// Attaches the design view and applies any layout that was read from XML before the view
        /// existed.
        /// </summary>
        public void SetDesignView(IViewCommands selectionPanel)
        {
            _selectionPanel = selectionPanel;
            UpdateSelectionPanel();
        }

        internal void SetDesignEditor(ExperimentResponseSource designEditor)
        {
            _designEditor = designEditor;
        }

        /// <summary>
        /// Selects by instance name, looking the name up among the experiment's controls, responses
        /// and constraints. The grid is updated only when one of them matches. The project
        /// selection is then set from GetSelectedObject, which can fall back to the scenario or the
        /// experiment.
        /// </summary>
        public void SelectItem(object source, string gridObjectInstanceName)
        {
            _selectedControls = _experiment.FindControl(gridObjectInstanceName);
            _selectedResponses = _experiment.FindResponse(gridObjectInstanceName);
            _selectedConstraints = _experiment.FindConstraint(gridObjectInstanceName);
            _selectedScenario = source as ExperimentScenario;
            if (_selectionPanel != null && (_selectedControls != null || _selectedResponses != null || _selectedConstraints != null))
            {
                _selectionPanel.SelectGridObject(gridObjectInstanceName);
            }
            _app.SetSelection(GetSelectedObject() as IGridObject, SelectionContext, null);
        }

        public void ApplyEditorLines(string[] lines)
        {
            _designEditor.ApplyLines(lines);
        }

        public void RefreshDesignView()
        {
            if (_selectionPanel != null)
            {
                _selectionPanel.RefreshView();
            }
        }

        /// <summary>
        /// Lock-free subscribe: the listener is combined with a snapshot of the field, and the
        /// result is stored only if the field still holds that snapshot. Otherwise the loop retries
        /// with the value another thread wrote.
        /// </summary>
        public void AddMessageListener(Action<string> value)
        {
            Action<string> statusMessageHandler = _statusMessageHandler;
            Action<string> previousHandler;

            do
            {
                previousHandler = statusMessageHandler;
                Action<string> localHandler = (Action<string>)Delegate.Combine(previousHandler, value);
                statusMessageHandler = Interlocked.CompareExchange(ref _statusMessageHandler, localHandler, previousHandler);
            }
            while (statusMessageHandler != previousHandler);
        }

        /// <summary>
        /// Same compare-and-swap retry loop as AddMessageListener, with Delegate.Remove; removing a
        /// listener that is not present leaves the delegate unchanged.
        /// </summary>
        public void RemoveMessageListener(Action<string> value)
        {
            Action<string> statusMessageHandler = _statusMessageHandler;
            Action<string> previousHandler;

            do
            {
                previousHandler = statusMessageHandler;
                Action<string> localHandler = (Action<string>)Delegate.Remove(previousHandler, value);
                statusMessageHandler = Interlocked.CompareExchange(ref _statusMessageHandler, localHandler, previousHandler);
            }
            while (statusMessageHandler != previousHandler);
        }

        /// <summary>
        /// Every experiment message goes to the application log with an "[Experiment]" prefix and
        /// then to the registered listeners, if there are any.
        /// </summary>
        private void SendExperimentMessage(string message)
        {
            if (_app != null)
            {
                _app.WriteLog(string.Format("[Experiment] {0}", message));
            }
            if (_statusMessageHandler != null)
            {
                _statusMessageHandler(message);
            }
        }

        /// <summary>
        /// Overload for plain EventHandler listeners, which are registered as content-changed
        /// handlers on the experiment, not for run progress.
        /// </summary>
        public void AddExperimentHandler(EventHandler handler)
        {
            _experiment.AddContentChanged(handler);
        }

        public void RemoveExperimentHandler(EventHandler handler)
        {
            _experiment.RemoveContentChanged(handler);
        }

        public bool IsIdle()
        {
            return !_experiment.IsRunning();
        }

        public void AddExperimentEditCommand(ExperimentScenario scenario)
        {
            // Runs through the undo stack a command that copies the scenario's control values into
            // the model, so the copy can be undone.
            _app.GetProjectContext().UndoStack.Execute(new ExperimentInstanceCommand(scenario));
        }

        public void AddExperimentRemoveCommand(ExperimentScenario scenario)
        {
            // Runs through the undo stack a command that copies the model's current values into
            // the scenario.
            _app.GetProjectContext().UndoStack.Execute(new ExperimentScenarioCommand(scenario));
        }

        public void NavigateTo(IObjectCollection objects)
        {
            _app.NavigateTo(objects, (Action)null);
        }

        /// <summary>
        /// Collects a model for each control that supports scenario generation and asks the
        /// selection panel to validate them. The panel may change the modified flag through the ref
        /// argument, and the flag is written back. Returns false when no panel is attached.
        /// </summary>
        public bool ApplyDesignChanges()
        {
            var concreteScenarios = new BindingList<ExperimentControlModel>();
            foreach (IExperimentControl control in ((IExperiment)_experiment).Controls)
            {
                ExperimentControl experimentControl = control as ExperimentControl;
                if (experimentControl != null && experimentControl.SupportsScenarioGeneration())
                {
                    concreteScenarios.Add(new ExperimentControlModel(control));
                }
            }

            bool experimentModifiedValue = _experiment.IsModified();
            bool hasErrors = _selectionPanel != null && _selectionPanel.ValidateControls(concreteScenarios, ref experimentModifiedValue);
            _experiment.SetModified(experimentModifiedValue);
            return hasErrors;
        }

        /// <summary>
        /// Builds every combination of control values as new scenarios, provided the count is
        /// within the configured maximum. The previous rows are made inactive and the new ones
        /// active, and the additions are recorded as a single undoable command.
        /// </summary>
        public void GenerateScenarios()
        {
            var experimentScenarioSizingContext = new ScenarioGenerator(_experiment, _experiment.IsModified());
            // This total is used both for the limit check and as the denominator of the progress
            // fraction.
            ulong numScenariosToGenerate = experimentScenarioSizingContext.GetTotalCombinations();
            uint? maxScenarios = _app.GetHostWindow()?.AppSettingsStorage.ScenarioGeneratorMaxScenarios;
            // Comparing with a null uint? is false, so without a host window no limit is enforced.
            // Example: 5000 combinations against a limit of 1000 shows a message and generates
            // nothing.
            if (numScenariosToGenerate > maxScenarios)
            {
                _app.GetHostWindow().NotifyInformation(string.Format(LocalizedStrings.ScenarioGeneratorTooManyScenariosMessage, numScenariosToGenerate, _app.GetHostWindow().AppSettingsStorage.ScenarioGeneratorMaxScenarios), false);
                return;
            }

            using IProgressReporter progress = _app.GetHostWindow()?.CreateProgressNotification();
            // Counts the rows before generation, so the loop below can tell existing rows from new
            // ones.
            int numScenariosCurrentlyEnabled = _experiment.EnumerateRows().Count();
            var generatedScenarios = new List<IScenario>();
            // The dispose guard is held open while AdvanceScenarios fills generatedScenarios.
            // Progress is reported as the fraction generated so far.
            using (_experiment.DisposeGuard().Begin())
            {
                while (experimentScenarioSizingContext.AdvanceScenarios(numScenariosCurrentlyEnabled, generatedScenarios))
                {
                    if (progress != null)
                        progress.OnProgress(LocalizedStrings.GeneratingScenariosProgressText(), (double)generatedScenarios.Count / numScenariosToGenerate);
                }
            }
            // Only when something was generated are the existing rows turned off and the new ones
            // turned on.
            if (generatedScenarios.Count > 0)
            {
                //disable existing scenarios
                foreach (ExperimentScenario scenario in _experiment.EnumerateRows().Take(numScenariosCurrentlyEnabled))
                {
                    scenario.Active = false;
                }

                using (_experiment.DisposeGuard().Begin())
                {
                    //enable new scenarios
                    foreach (IScenario scenario in generatedScenarios)
                    {
                        scenario.Active = true;
                    }
                }

                // The generated scenarios are cast to ExperimentScenario before they go into
                // AddObjectsCommand, and the cast throws if any of them is of another type.
                _app.GetProjectContext().UndoStack.Execute(new AddObjectsCommand(_experiment, generatedScenarios.Cast<ExperimentScenario>().ToArray()), null, null);
            }
        }

        /// <summary>
        /// Always a one-element list. The element can be the experiment itself when nothing
        /// narrower is selected.
        /// </summary>
        public IEnumerable<Object> SelectedObjects
        {
            get
            {
                List<Object> selection = new List<Object> { GetSelectedObject() };
                return selection;
            }
        }

        public object GetSelectedObject()
        {
            if (_selectedControls != null)
                return _selectedControls;
            if (_selectedResponses != null)
                return _selectedResponses;
            if (_selectedConstraints != null)
                return _selectedConstraints;
            if (_selectedScenario != null)
                return _selectedScenario;
            return _experiment;
        }

        /// <summary>
        /// The facility model of the experiment's document, passed as context with every
        /// SetSelection call made here.
        /// </summary>
        public PropertyGridContext SelectionContext
        {
            get { return _experiment.ModelDocument().GetFacilityModel(); }
        }

        public string Description
        {
            get { return null; }
        }

        /// <summary>
        /// Returns true for this experiment, for a scenario whose definition is this experiment,
        /// for a response in Responses() and for a constraint in Parameters(). Any other object
        /// returns false.
        /// </summary>
        public bool OwnsObject(object obj)
        {
            if (ReferenceEquals(obj as Experiment2, _experiment))
            {
                return true;
            }

            ExperimentScenario scenario = obj as ExperimentScenario;
            if (scenario != null && ReferenceEquals(scenario.definition, _experiment))
            {
                return true;
            }

            if (obj is ExperimentResponse)
            {
                return _experiment.Responses().Contains(obj as ExperimentResponse);
            }

            return obj is ExperimentConstraint && _experiment.Parameters().Contains(obj as ExperimentConstraint);
        }

        /// <summary>
        /// Returns false only when no design view is attached. Selecting the experiment clears
        /// every typed selection. Selecting a scenario clears the others and passes the entity name
        /// with the control suffix. Any other object goes through OnSelectionChanged.
        /// </summary>
        public bool SelectObject(object obj, string entityInstanceName)
        {
            if (_selectionPanel == null)
                return false;

            Experiment2 exp = obj as Experiment2;
            if (ReferenceEquals(exp, _experiment))
            {
                _selectedControls = null;
                _selectedResponses = null;
                _selectedConstraints = null;
                _selectedScenario = null;
                _selectionPanel.SelectGridObject(string.Empty);
                _selectionPanel.SelectScenario(null, null);
                _app.SetSelection(exp, SelectionContext, null);
                return true;
            }

            _selectedScenario = obj as ExperimentScenario;
            if (_selectedScenario != null)
            {
                _selectedControls = null;
                _selectedResponses = null;
                _selectedConstraints = null;
                _selectionPanel.SelectGridObject(string.Empty);
                // The "_ExperimentControl" suffix matches the naming that OnSelectionChanged uses
                // for controls, so the scenario view can find the same grid row.
                _selectionPanel.SelectScenario(_selectedScenario, entityInstanceName == null ? null : entityInstanceName + "_ExperimentControl");
                _app.SetSelection(_selectedScenario, SelectionContext, null);
                return true;
            }

            OnSelectionChanged(obj as IGridObject);
            _app.SetSelection(GetSelectedObject() as IGridObject, SelectionContext, null);
            return true;
        }

        /// <summary>
        /// Writes the pending layout if one is still waiting. Otherwise it saves a fresh layout
        /// from the selection panel. With neither, no ExperimentDesign element is written.
        /// </summary>
        public void WriteToXml(XmlWriter xmlWriter, XmlWriteContext context)
        {
            if (this._experimentDesign != null)
            {
                this.WriteProperties(xmlWriter, this._experimentDesign);
            }
            else if (_selectionPanel != null)
            {
                TableLayout selectionPanel = new TableLayout();
                this._selectionPanel.SaveDesign(selectionPanel);

                this.WriteProperties(xmlWriter, selectionPanel);
            }
        }

        private void WriteProperties(XmlWriter xmlWriter, TableLayout scenarioProperties)
        {
            xmlWriter.WriteStartElement("ExperimentDesign");
            scenarioProperties.WriteXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads an ExperimentDesign element into a new layout and keeps it only on success. It is
        /// applied right away if a panel exists, and otherwise when SetDesignView is called later.
        /// </summary>
        public bool ReadFromXml(XmlReader reader, LoadContext context, object tag)
        {
            TableLayout scenarioProperties = new TableLayout();
            if (XmlHelper.ReadElement(reader, "ExperimentDesign", (XmlHelper.ElementReadAction)null, (XmlReader r) => scenarioProperties.TryReadXml(r)))
            {
                _experimentDesign = scenarioProperties;
                UpdateSelectionPanel();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the pending layout once, after putting the Controls band before the Responses
        /// band. Does nothing until both a panel and a pending layout exist.
        /// </summary>
        private void UpdateSelectionPanel()
        {
            if (_selectionPanel != null && _experimentDesign != null)
            {
                int firstIndex = _experimentDesign.Bands.FindIndex(_ => _.GetBandName() == ResourceStrings.ControlsCategory());
                int secondIndex = _experimentDesign.Bands.FindIndex(_ => _.GetBandName() == ResourceStrings.ResponsesCategory());
                // Example: the bands Responses(0), Other(-1), Controls(1) become Controls,
                // Responses, Other. Visible indices are then renumbered in list order to 0 and 1,
                // and the hidden band keeps -1.
                if (firstIndex >= 0 && secondIndex >= 0 && firstIndex > secondIndex)
                {
                    BandLayout row = _experimentDesign.Bands[firstIndex];
                    _experimentDesign.Bands.RemoveAt(firstIndex);
                    _experimentDesign.Bands.Insert(secondIndex, row);
                    int count = 0;
                    foreach (BandLayout r in _experimentDesign.Bands)
                    {
                        if (r.GetVisibleIndex() != -1)
                        {
                            r.SetVisibleIndex(count++);
                        }
                    }
                }
                _selectionPanel.LoadDesign(_experimentDesign);
                // Clearing the field makes the layout apply only once. After this, WriteToXml
                // saves from the panel.
                _experimentDesign = null;
            }
        }

        /// <summary>
        /// Binding list that assigns grid categories to control columns and blocks adding, editing
        /// and removing rows while a run is in progress.
        /// </summary>
        private class ControlBindingList : EditableBindingList
        {
            public ControlBindingList(Experiment2 experiment, ProjectController app)
                : base(experiment, app, experiment.ModelDocument().GetFacilityModel())
            {
                experiment.RunStarted += Experiment_RunStarted;
                experiment.RunCompleted += Experiment_RunCompleted;
            }

            public void DetachExperiment(Experiment2 experiment)
            {
                experiment.RunStarted -= Experiment_RunStarted;
                experiment.RunCompleted -= Experiment_RunCompleted;
            }

            /// <summary>
            /// Returns the property definition behind an inventory or constraint control
            /// descriptor, or null for any other descriptor.
            /// </summary>
            private PropertyDefinition GetPropertyDefinition(PropertyDescriptor descriptor)
            {
                InventoryControlDescriptor controlDescriptor = descriptor as InventoryControlDescriptor;
                if (controlDescriptor != null)
                {
                    return controlDescriptor.Source();
                }

                ConstraintControlDescriptor constraintDescriptor = descriptor as ConstraintControlDescriptor;
                if (constraintDescriptor != null)
                {
                    return constraintDescriptor.Source();
                }

                return null;
            }

            /// <summary>
            /// For control descriptors, adds a category and a background-color attribute to the
            /// original attributes. A blank definition category maps to the Controls category, and
            /// a named one goes into the subcategory format. Example: a property named "Speed" gets
            /// the color property name "SpeedColor".
            /// </summary>
            protected override Attribute[] GetAdditionalAttributesFor(PropertyDescriptor original)
            {
                if (original is InventoryControlDescriptor || original is ConstraintControlDescriptor)
                {
                    PropertyDefinition propertyDefinition = GetPropertyDefinition(original);
                    string categoryName = propertyDefinition != null ? propertyDefinition.CategoryName : string.Empty;
                    if (string.IsNullOrWhiteSpace(categoryName))
                    {
                        categoryName = ResourceStrings.ControlsCategory();
                    }
                    else
                    {
                        categoryName = string.Format(ResourceStrings.ControlsSubcategoryFormat(), categoryName);
                    }
                    var custom = new List<Attribute>(original.Attributes.Cast<Attribute>()) { new CategoryAttribute(categoryName), new DynamicDisplayBackgroundColorPropertyAttribute(original.Name + "Color") };
                    return custom.ToArray();
                }

                else
                    return base.GetAdditionalAttributesFor(original);
            }

            /// <summary>
            /// Locks the list during a run. Experiment_RunCompleted unlocks it whether the run
            /// ended in success, cancellation or error.
            /// </summary>
            private void Experiment_RunStarted(object sender, RunStartedEventArgs e)
            {
                this.AllowNew = false;
                this.AllowEdit = false;
                this.AllowRemove = false;
            }

            private void Experiment_RunCompleted(object sender, RunCompletedEventArgs e)
            {
                this.AllowNew = true;
                this.AllowEdit = true;
                this.AllowRemove = true;
            }
        }

        /// <summary>
        /// Undoable command that copies a scenario's included control values, table bindings and
        /// importer configurations into the model. All values are captured at construction, so Do
        /// and Undo replay that fixed snapshot.
        /// </summary>
        private class ExperimentInstanceCommand : IUndoableAction
        {
            private readonly ExperimentScenario _scenario;
            private readonly List<RepeatGroup> _repeatGroups;
            private readonly AttachedObjectType _modelObject;
            /// <summary>
            /// Values read from the scenario's properties, applied to the model by Do.
            /// </summary>
            private readonly PendingOperation _scenarioValues = new PendingOperation(null, true, null, null);
            /// <summary>
            /// Model values as they were when the command was built, restored by Undo.
            /// </summary>
            private readonly PendingOperation _modelValues = new PendingOperation(null, true, null, null);
            private readonly List<ControlSnapshot> _tableBindings = new List<ControlSnapshot>();
            private readonly List<ResponseSnapshot> _importerConfigurations = new List<ResponseSnapshot>();

            /// <summary>
            /// Pairs each scenario property with the model property that has the same definition,
            /// and keeps only the pairs the scenario includes. Both sides are recorded into
            /// separate pending operations, and repeat groups are taken from the model side.
            /// </summary>
            public ExperimentInstanceCommand(ExperimentScenario scenario)
            {
                _scenario = scenario;
                FacilityModel facility = (_scenario.definition as Experiment2).ModelDocument().GetFacilityModel();
                _modelObject = facility.ParentElement;
                var pairs = _scenario.propertyGroup.Cast<PropertyInstance>()
                    .Join(_modelObject.propertyGroup.Cast<PropertyInstance>(), p => p.GetDefinition(), p => p.GetDefinition(), (prop, modelProp) => new { prop, modelProp })
                    .Where(_ => _scenario.IsPropertyIncluded(_.prop))
                    .Select(_ => new { ScenarioProp = _.prop, ModelProp = _.modelProp });
                _repeatGroups = pairs.Where(_ => _.ModelProp is RepeatGroup).Select(_ => (RepeatGroup)(object)_.ModelProp).ToList();
                foreach (var pair in pairs)
                {
                    pair.ModelProp.LoadInitialPropertyValue(_modelValues, string.Empty, PropertyInstance.InitialValueSource.Default);
                    pair.ScenarioProp.LoadInitialPropertyValue(_scenarioValues, string.Empty, PropertyInstance.InitialValueSource.Default);
                }
                foreach (Table2 table in facility.GetTables())
                {
                    string bindingName = _scenario.GetTableBindingValue(table);
                    // Only tables for which the scenario has a binding name are recorded. The old
                    // name is the table's current binding and the new name is the scenario's.
                    if (!string.IsNullOrEmpty(bindingName))
                    {
                        _tableBindings.Add(new ControlSnapshot(table, table.ImportBinding?.Name, bindingName));
                    }
                }
                foreach (DataImporter importer in facility.GetDataImporters())
                {
                    // Every importer is recorded, pairing its current active configuration name
                    // with the scenario's configuration value.
                    _importerConfigurations.Add(new ResponseSnapshot(importer, importer.GetActiveConfiguration()?.GetName(), _scenario.GetAddInConfigurationValue(importer)));
                }
            }

            public void Do()
            {
                Apply(_scenarioValues, true);
            }

            public void Undo()
            {
                Apply(_modelValues, false);
            }

            /// <summary>
            /// Empties the model's repeat groups, replaces the model's values with the given
            /// snapshot, then looks up table bindings and importer configurations by name. A name
            /// with no match sets null.
            /// </summary>
            private void Apply(PendingOperation values, bool useNewNames)
            {
                foreach (RepeatGroup group in _repeatGroups)
                {
                    group.Items.Clear();
                }
                values.Apply(_modelObject.propertyGroup, TableRow.ApplyMode.Replace);
                foreach (ControlSnapshot snapshot in _tableBindings)
                {
                    string name = useNewNames ? snapshot.GetNewName() : snapshot.GetOldName();
                    NamedDataBinding binding = snapshot.GetControl().GetImportBindings().FirstOrDefault(b => b.Name == name);
                    snapshot.GetControl().SetImportBinding(binding);
                }
                foreach (ResponseSnapshot snapshot in _importerConfigurations)
                {
                    string name = useNewNames ? snapshot.GetNewName() : snapshot.GetOldName();
                    Configuration2 configuration = snapshot.GetResponse().GetConfigurations().FirstOrDefault(c => c.GetName() == name);
                    snapshot.GetResponse().SetActiveConfiguration(configuration);
                }
                (_scenario.definition as Experiment2).ModelDocument().GetFacilityModel().ParentElement.propertyGroup.NotifyValuesChanged();
            }

            public override string ToString()
            {
                // Undo history label naming the scenario and the model document it copies into.
                string name = (_scenario.definition as Experiment2).ModelDocument().Name;
                return string.Format(LocalizedStrings.CopyControlValuesToModel(), _scenario.InstanceName, name);
            }

            /// <summary>
            /// Holds a table's binding name before and after the copy; Apply picks one of them by
            /// direction.
            /// </summary>
            private readonly struct ControlSnapshot
            {
                private readonly Table2 _control;
                private readonly string _oldName;
                private readonly string _newName;

                public ControlSnapshot(Table2 control, string oldName, string newName)
                {
                    _control = control;
                    _oldName = oldName;
                    _newName = newName;
                }

                public Table2 GetControl()
                {
                    return _control;
                }

                public string GetOldName()
                {
                    return _oldName;
                }

                public string GetNewName()
                {
                    return _newName;
                }
            }

            /// <summary>
            /// Same before/after naming for an importer's active configuration.
            /// </summary>
            private readonly struct ResponseSnapshot
            {
                private readonly ImporterBase _response;
                private readonly string _oldName;
                private readonly string _newName;

                public ResponseSnapshot(ImporterBase response, string oldName, string newName)
                {
                    _response = response;
                    _oldName = oldName;
                    _newName = newName;
                }

                public ImporterBase GetResponse()
                {
                    return _response;
                }

                public string GetOldName()
                {
                    return _oldName;
                }

                public string GetNewName()
                {
                    return _newName;
                }
            }
        }

        /// <summary>
        /// Undoable command that copies the model's current control values, table bindings and
        /// importer configurations into a scenario. It is the reverse direction of
        /// ExperimentInstanceCommand, with its values likewise fixed at construction.
        /// </summary>
        private class ExperimentScenarioCommand : IUndoableAction
        {
            private readonly ExperimentScenario _scenario;
            private readonly List<RepeatGroup> _repeatGroups;
            private readonly AttachedObjectType _modelObject;
            private readonly PendingOperation _scenarioValues = new PendingOperation(null, true, null, null);
            private readonly PendingOperation _modelValues = new PendingOperation(null, true, null, null);
            private readonly List<ControlEntry> _tableBindings = new List<ControlEntry>();
            private readonly List<ResponseEntry> _importerConfigurations = new List<ResponseEntry>();

            public ExperimentScenarioCommand(ExperimentScenario scenario)
            {
                _scenario = scenario;
                FacilityModel facility = (_scenario.definition as Experiment2).ModelDocument().GetFacilityModel();
                _modelObject = facility.ParentElement;
                var pairs = _scenario.propertyGroup.Cast<PropertyInstance>()
                    .Join(_modelObject.propertyGroup.Cast<PropertyInstance>(), p => p.GetDefinition(), p => p.GetDefinition(), (prop, modelProp) => new { prop, modelProp })
                    .Where(_ => _scenario.IsPropertyIncluded(_.prop))
                    .Select(_ => new { ScenarioProp = _.prop, ModelProp = _.modelProp });
                // Repeat groups are taken from the scenario side here, because the scenario is the
                // object being written.
                _repeatGroups = pairs.Where(_ => _.ScenarioProp is RepeatGroup).Select(_ => (RepeatGroup)(object)_.ScenarioProp).ToList();
                foreach (var pair in pairs)
                {
                    pair.ModelProp.LoadInitialPropertyValue(_modelValues, string.Empty, PropertyInstance.InitialValueSource.Default);
                    pair.ScenarioProp.LoadInitialPropertyValue(_scenarioValues, string.Empty, PropertyInstance.InitialValueSource.Default);
                }
                foreach (Table2 table in facility.GetTables())
                {
                    // Every table is recorded: old is the scenario's binding value and new is the
                    // table's current binding name, which is null when the table has none.
                    _tableBindings.Add(new ControlEntry(table, _scenario.GetTableBindingValue(table), table.ImportBinding?.Name));
                }
                foreach (DataImporter importer in facility.GetDataImporters())
                {
                    _importerConfigurations.Add(new ResponseEntry(importer, _scenario.GetAddInConfigurationValue(importer), importer.GetActiveConfiguration()?.GetName()));
                }
            }

            /// <summary>
            /// Clears the scenario's repeat groups and merges the model snapshot into the scenario.
            /// It then overwrites each binding and configuration with the model's name and raises
            /// value-changed notifications.
            /// </summary>
            public void Do()
            {
                ClearRepeatGroups();
                _modelValues.Apply(_scenario.propertyGroup, TableRow.ApplyMode.Merge);
                foreach (ControlEntry entry in _tableBindings)
                {
                    _scenario.SetTableBindingValue(entry.GetControl(), entry.GetNewName(), ExperimentScenario.ValueSetMode.Overwrite);
                }
                foreach (ResponseEntry entry in _importerConfigurations)
                {
                    _scenario.SetAddInConfigurationValue(entry.GetResponse(), entry.GetNewName(), ExperimentScenario.ValueSetMode.Overwrite);
                }
                _scenario.propertyGroup.NotifyValuesChanged();
            }

            /// <summary>
            /// Restores the scenario with Replace, not Merge, so its snapshot fully replaces what
            /// Do wrote, and then puts the original binding and configuration names back.
            /// </summary>
            public void Undo()
            {
                ClearRepeatGroups();
                _scenarioValues.Apply(_scenario.propertyGroup, TableRow.ApplyMode.Replace);
                foreach (ControlEntry entry in _tableBindings)
                {
                    _scenario.SetTableBindingValue(entry.GetControl(), entry.GetOldName(), ExperimentScenario.ValueSetMode.Overwrite);
                }
                foreach (ResponseEntry entry in _importerConfigurations)
                {
                    _scenario.SetAddInConfigurationValue(entry.GetResponse(), entry.GetOldName(), ExperimentScenario.ValueSetMode.Overwrite);
                }
                _scenario.propertyGroup.NotifyValuesChanged();
            }

            private void ClearRepeatGroups()
            {
                foreach (RepeatGroup group in _repeatGroups)
                {
                    group.Items.Clear();
                }
            }

            public override string ToString()
            {
                string name = (_scenario.definition as Experiment2).ModelDocument().Name;
                return string.Format(LocalizedStrings.CopyModelControlValuesToScenario(), name, _scenario.InstanceName);
            }

            /// <summary>
            /// Binding names for one table: old is the scenario's value and new is the model's.
            /// </summary>
            private readonly struct ControlEntry
            {
                private readonly Table2 _control;
                private readonly string _oldName;
                private readonly string _newName;

                public ControlEntry(Table2 control, string oldName, string newName)
                {
                    _control = control;
                    _oldName = oldName;
                    _newName = newName;
                }

                public Table2 GetControl()
                {
                    return _control;
                }

                public string GetOldName()
                {
                    return _oldName;
                }

                public string GetNewName()
                {
                    return _newName;
                }
            }

            /// <summary>
            /// Configuration names for one importer: old is the scenario's value and new is the
            /// model's active configuration.
            /// </summary>
            private readonly struct ResponseEntry
            {
                private readonly DataImporter _response;
                private readonly string _oldName;
                private readonly string _newName;

                public ResponseEntry(DataImporter response, string oldName, string newName)
                {
                    _response = response;
                    _oldName = oldName;
                    _newName = newName;
                }

                public DataImporter GetResponse()
                {
                    return _response;
                }

                public string GetOldName()
                {
                    return _oldName;
                }

                public string GetNewName()
                {
                    return _newName;
                }
            }
        }
    }
}
