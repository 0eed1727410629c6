/*
 * Provides undoable reorder actions, a list view of a facility's neural network models, a
 * synchronizer that keeps a flat object list matching a selected definition, a scene view that
 * wraps its selection with table rows, and a summary report that switches among plan result lists.
 * Each reorder action stores an object, a new position and an old position, and calls the same
 * move method for Do and Undo. The models view sends every user edit through the command history
 * reached by aD().g().HUX, and uses the clipboard to exchange XML fragments. The synchronizer
 * rebuilds its list in SetContext and then patches it from facility events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;

namespace App.Commands
{
    /// <summary>
    /// Do moves the run to newIndex in the project node's model and Undo moves it back to oldIndex,
    /// so the caller must pass the index from before the move as the last argument.
    /// </summary>
    internal class AssignValueAction : global::Commands.IUndoableAction
    {
        private App.ResourceLogs.ProjectTreeModel.ProjectNode node;
        private AddInRegistry.ExperimentRunner run;
        private int oldIndex;
        private int newIndex;
        /// <summary>
        /// The third argument becomes newIndex and the fourth becomes oldIndex, whatever their
        /// parameter names say.
        /// </summary>
        internal AssignValueAction(App.ResourceLogs.ProjectTreeModel.ProjectNode editLogic, AddInRegistry.ExperimentRunner model, int defaultValue, int undoValue)
        {
            this.node = editLogic;
            this.run = model;
            this.newIndex = defaultValue;
            this.oldIndex = undoValue;
        }

        public void Do()
        {
            this.node.Model.MoveModel(this.run, this.newIndex);
        }

        public void Undo()
        {
            this.node.Model.MoveModel(this.run, this.oldIndex);
        }

        public override string ToString()
        {
            // Gives the undo/redo label, with the run's name placed in the localized format.
            return string.Format(App.Support2.LocalizedStrings.ActionReorderModelWithinProject(), this.run.Name);
        }
    }

    /// <summary>
    /// Reorders resource within owner's model. The constructor takes the new index before the old
    /// one, the same order AssignValueAction uses.
    /// </summary>
    internal class AssignPropertyAction : global::Commands.IUndoableAction
    {
        private AddInRegistry.ExperimentRunner owner;
        private AddInRegistry.ExperimentRunner resource;
        private int oldIndex;
        int newIndex;
        internal AssignPropertyAction(AddInRegistry.ExperimentRunner ownerModel, AddInRegistry.ExperimentRunner resourceModel, int newValue, int oldValue)
        {
            owner = ownerModel;
            resource = resourceModel;
            oldIndex = oldValue;
            newIndex = newValue;
        }

        public void Do()
        {
            owner.Model.MoveModel(resource, newIndex);
        }

        public void Undo()
        {
            owner.Model.MoveModel(resource, oldIndex);
        }

        public override string ToString()
        {
            // The label names the moved resource first and its owning model second.
            return string.Format(App.Support2.LocalizedStrings.ActionReorderBaselineWithinModel(), this.resource.Name, owner.Name);
        }
    }
}

namespace App.Caching
{
    /// <summary>
    /// Unlike the other reorder actions, this one reads the old position itself. It must therefore
    /// be built before the experiment is moved. If the experiment is not in the run's list at that
    /// time, IndexOf returns -1, and Undo passes that value to MoveExperiment unchanged.
    /// </summary>
    internal class MoveElementAction : global::Commands.IUndoableAction
    {
        private AddInRegistry.ExperimentRunner run;
        private App.Experimentation.Experiment2 experiment;
        private int oldIndex;
        private int newIndex;
        /// <summary>
        /// The third argument is the target index for Do, despite its name.
        /// </summary>
        internal MoveElementAction(AddInRegistry.ExperimentRunner model, App.Experimentation.Experiment2 variable, int undoValue)
        {
            this.run = model;
            this.experiment = variable;
            this.newIndex = undoValue;
            // Reads the current list when the action is built, so Undo returns the experiment to
            // the place it held at that time.
            this.oldIndex = this.run.GetExperiments().IndexOf(variable);
        }

        public void Do()
        {
            this.run.MoveExperiment(this.experiment, this.newIndex);
        }

        public void Undo()
        {
            this.run.MoveExperiment(this.experiment, this.oldIndex);
        }

        public override string ToString()
        {
            return string.Format(App.Support2.LocalizedStrings.ActionReorderExperimentWithinModel(), this.experiment.Name, this.run.Name);
        }
    }

    /// <summary>
    /// Moves a symbol within the collection that bz() returns on the node's model. Do uses
    /// newPosition and Undo uses oldPosition.
    /// </summary>
    internal class MoveObjectAction : global::Commands.IUndoableAction
    {
        private App.ResourceLogs.ProjectTreeModel.ProjectNode node;
        private App.Adapters.SymbolDefinition symbol;
        private int newPosition;
        private int oldPosition;
        internal MoveObjectAction(App.ResourceLogs.ProjectTreeModel.ProjectNode editLogic, App.Adapters.SymbolDefinition reportPanel, int newPosition, int oldPosition)
        {
            this.node = editLogic;
            this.symbol = reportPanel;
            this.newPosition = newPosition;
            this.oldPosition = oldPosition;
        }

        public void Do()
        {
            this.node.Model.bz().Move(this.symbol, this.newPosition);
        }

        public void Undo()
        {
            this.node.Model.bz().Move(this.symbol, this.oldPosition);
        }

        public override string ToString()
        {
            return string.Format(App.Support2.LocalizedStrings.ActionReorderSymbolWithinProject(), this.symbol.Name);
        }
    }
}

namespace App.ResourceLogs
{
    using Onnx;
    using Dorvetec;

    /// <summary>
    /// Lists the neural network models of one facility. Adding, importing, deleting, training,
    /// clearing and replacing models all go through HUX.Execute with a command object, so each
    /// change can be undone. Clipboard cut, copy and paste move models as XML text.
    /// </summary>
    internal class NeuralNetworkModelsView : App.Commands.ListViewBase<IItemDescriptor>
    {
        /// <summary>
        /// Wraps the facility's neural network list in a descriptor list, which is returned as
        /// ListViewItemsCore.
        /// </summary>
        public readonly BindingList<IItemDescriptor> Items;
        private readonly App.Facility.FacilityModel facility;
        /// <summary>
        /// Set only by SetCurrentSelection. TrainSelectedModel calls it without a check, so it must
        /// be set before training is started on a FeedforwardModel selection.
        /// </summary>
        private INeuralNetworkTrainer trainer;

        public NeuralNetworkModelsView(global::Commands.ProjectController controller, AddInRegistry.ExperimentRunner run) : base(controller)
        {
            this.facility = run.GetFacilityModel();
            // Dispose later removes a newly created delegate to the same method. This matches the
            // handler added here because delegate equality compares the target and the method.
            facility.Runtime.AddModelChanged(new EventHandler(OnInstanceNamesChanged));
            // The descriptor list is built over a single source list: the facility's neural
            // networks.
            Items = new App.ListViews.DescriptorBindingList(controller, facility, new IBindingList[] { facility.GetNeuralNetworks() });
        }

        protected override IBindingList ListViewItemsCore
        {
            get { return this.Items; }
        }

        /// <summary>
        /// Names the two extra columns the list view shows next to the base fields.
        /// </summary>
        public override List<string> AdditionalFieldNames
        {
            get { return new List<string> { "ObjectType", "Description" }; }
        }

        protected override App.Model.PropertyGridContext ObjectSelectionContext
        {
            get { return facility; }
        }

        public void SetCurrentSelection(INeuralNetworkTrainer resourceType)
        {
            trainer = resourceType;
        }

        /// <summary>
        /// Renaming is allowed only when the item's wrapped object can answer an ownership check
        /// and reports that it belongs to this facility. Every other item, including ones without
        /// IOwnershipCheck, returns false.
        /// </summary>
        public override bool CanRenameItem(IItemDescriptor item)
        {
            PropertyGrid.IOwnershipCheck selectionContext = item.Item as PropertyGrid.IOwnershipCheck;
            return selectionContext != null && selectionContext.IsOwnedBy(facility);
        }

        public override string Description
        {
            get { return App.Support2.LocalizedStrings.NeuralNetworkModelViewDescription(); }
        }

        /// <summary>
        /// Runs on every model change in the facility runtime, without looking at the event
        /// arguments. Each neural network model in the facility is asked to refresh its instance
        /// names.
        /// </summary>
        private void OnInstanceNamesChanged(object sender, EventArgs e)
        {
            foreach (App.FunctionBases.NeuralNetworkModel nnm in facility.GetNeuralNetworks())
            {
                nnm.OnInstanceNamesChanged();
            }
        }

        /// <summary>
        /// Adds a new FeedforwardModel through TrainedTimestampCommand. ImportFromFile and paste
        /// use the same command type to add a model.
        /// </summary>
        public void AddNewItem()
        {
            aD().g().HUX.Execute(new App.Support2.TrainedTimestampCommand(facility, new App.Experimentation.FeedforwardModel(facility, 1)));
        }

        /// <summary>
        /// A null file name from the dialog skips the import. If ModelLoader.a throws, Execute is
        /// never reached, and the error message names the file and repeats the exception text.
        /// </summary>
        public void ImportFromFile()
        {
            string openFileName = GetController().A().GetOpenFileName(global::Commands.FileDialogMode.Option12, global::Commands.FileFilterKind.Option0);
            if (openFileName != null)
            {
                try
                {
                    aD().g().HUX.Execute(new App.Support2.TrainedTimestampCommand(facility, App.Experimentation.ModelLoader.a(facility, openFileName)));
                }
                catch (Exception x)
                {
                    aD().A().NotifyError(String.Format(App.Support2.LocalizedStrings.Error_AddOnnxNeuralNetworkModel(), openFileName, x.Message), false);
                }
            }
        }

        /// <summary>
        /// Removes the selected model with a ListBindingCommand, the same command that DeleteModel
        /// runs after a cut. Selections that are not a NeuralNetworkModel are ignored.
        /// </summary>
        public void DeleteSelectedObject()
        {
            App.FunctionBases.NeuralNetworkModel nnm = this.ad() as App.FunctionBases.NeuralNetworkModel;
            if (nnm != null)
            {
                aD().g().HUX.Execute(new Editing.ListBindingCommand(facility, nnm));
            }
        }

        /// <summary>
        /// Only a FeedforwardModel selection is trained. The trainer returns a new model or null.
        /// Null leaves the model unchanged; otherwise ReplaceSeriesCommand swaps the old model for
        /// the new one as one undoable step.
        /// </summary>
        public void TrainSelectedModel()
        {
            App.Experimentation.FeedforwardModel nnm = this.ad() as App.Experimentation.FeedforwardModel;
            if (nnm != null)
            {
                App.Experimentation.FeedforwardModel updatedNNM = trainer.TrainNeuralNetworkModel(nnm);
                if (updatedNNM != null)
                {
                    aD().g().HUX.Execute(new App.EditHelpers.ReplaceSeriesCommand(nnm, updatedNNM));
                }
            }
        }

        /// <summary>
        /// Runs ClearSeriesCommand on the selected FeedforwardModel. Untrain calls this method.
        /// </summary>
        public void ShowModelDetails()
        {
            App.Experimentation.FeedforwardModel nnm = this.ad() as App.Experimentation.FeedforwardModel;
            if (nnm != null)
            {
                aD().g().HUX.Execute(new App.EditHelpers.ClearSeriesCommand(nnm));
            }
        }

        /// <summary>
        /// Runs ElementDeleteCommand with aD() and the selected model. m calls this method.
        /// </summary>
        public void EditModelProperties()
        {
            App.FunctionBases.NeuralNetworkModel nnm = this.ad() as App.FunctionBases.NeuralNetworkModel;
            if (nnm != null)
            {
                aD().g().HUX.Execute(new App.Edits.ElementDeleteCommand(aD(), nnm));
            }
        }

        /// <summary>
        /// Writes one CSV row per sample, then calls OpenLink with the saved path. For example,
        /// with separator ';' and BB() equal to 2, the header is
        /// "ActualValue;PredictedValue;Error;InputValue1;InputValue2". A sample with value 5 and
        /// prediction 4.5 gives "5;4.5;0.5;" followed by its two inputs. The numbers are formatted
        /// by StringBuilder.Append with the current culture.
        /// </summary>
        public void ExportTrainingData()
        {
            App.FunctionBases.NeuralNetworkModel nnm = this.ad() as App.FunctionBases.NeuralNetworkModel;
            if (nnm != null)
            {
                // The default name is built from the controller's value, the owner's name, the
                // model's name and the word TrainingData, and its extension is then forced to csv.
                string defaultFileName = Path.ChangeExtension(
                    GetController().BuildExportFileName(
                        GetController().g().a(),
                        nnm.HWs.Name,
                        nnm.Name,
                        "TrainingData"),
                    "csv");
                string saveFileName = GetController().A().GetSaveFileName(global::Commands.FileDialogMode.Option5, defaultFileName, global::Commands.FileFilterKind.Option0);
                // A null or empty name means no file was chosen, so nothing is written.
                if (!string.IsNullOrEmpty(saveFileName))
                {
                    try
                    {
                        // The separator comes from the controller's settings, not a fixed comma,
                        // so the header and the rows always share it.
                        char csvSeparator = GetController().g().A().bB();

                        using (StreamWriter sw = System.IO.File.CreateText(saveFileName))
                        {
                            StringBuilder headerLine = new StringBuilder();
                            headerLine.Append("ActualValue" + csvSeparator + "PredictedValue" + csvSeparator + "Error");
                            // The number of input columns comes from BB() and is numbered from 1.
                            // Each row writes every entry of Values, so rows match the header only
                            // when Values has BB() entries.
                            for (int i = 1; i <= nnm.BB(); ++i)
                                headerLine.Append(csvSeparator).Append("InputValue" + i.ToString());

                            sw.WriteLine(headerLine.ToString());

                            App.Collections.SampleRecord[] data = nnm.BD();
                            // One inference session serves every row, so the model is prepared
                            // once rather than once per sample.
                            App.Collections.InferenceSessionBase inferenceSession = nnm.CreateInferenceSession();
                            foreach (App.Collections.SampleRecord trainingDataPair in data)
                            {
                                // The same builder that held the header is cleared and reused for
                                // each row.
                                headerLine.Clear();
                                headerLine.Append(trainingDataPair.Value);

                                double predictedValue = inferenceSession.Run(trainingDataPair.Values);
                                headerLine.Append(csvSeparator).Append(predictedValue);
                                // Error is actual minus predicted: an actual of 5 and a prediction
                                // of 4.5 give 0.5, and a prediction of 6 gives -1.
                                headerLine.Append(csvSeparator).Append(trainingDataPair.Value - predictedValue);
                                foreach (float inputValue in trainingDataPair.Values)
                                    headerLine.Append(csvSeparator).Append(inputValue);

                                sw.WriteLine(headerLine.ToString());
                            }
                            // The stream is closed inside the using block, before OpenLink is
                            // called with the same path.
                            sw.Close();
                        }
                        GetController().A().OpenLink(saveFileName);
                    }
                    catch (Exception ex)
                    {
                        // Errors from writing or from OpenLink are shown with the exception
                        // message only.
                        GetController().A().NotifyError(ex.Message, false);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the selected model as an ONNX file. The default name ends in .onnx and uses the
        /// word Model.
        /// </summary>
        public void ExportOnnxModel()
        {
            App.FunctionBases.NeuralNetworkModel nnm = this.ad() as App.FunctionBases.NeuralNetworkModel;
            if (nnm != null)
            {
                string defaultFileName = Path.ChangeExtension(
                    GetController().BuildExportFileName(
                        GetController().g().a(),
                        nnm.HWs.Name,
                        nnm.Name,
                        "Model"),
                    "onnx");
                string saveFileName = GetController().A().GetSaveFileName(global::Commands.FileDialogMode.Option12, defaultFileName, global::Commands.FileFilterKind.Option0);
                if (!string.IsNullOrEmpty(saveFileName))
                {
                    try
                    {
                        Onnx.ModelProto model = nnm.ToModelProto();
                        // A null proto ends the export with no file and no message.
                        if (model == null)
                            return;
                        model.WriteToFile(saveFileName);
                    }
                    catch (Exception ex)
                    {
                        GetController().A().NotifyError(ex.Message, false);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the selected model with the contents of a chosen ONNX file. Empty or null file
        /// names are ignored.
        /// </summary>
        public void ImportOnnxModel()
        {
            App.FunctionBases.NeuralNetworkModel nnm = this.ad() as App.FunctionBases.NeuralNetworkModel;
            if (nnm != null)
            {
                string openFileName = GetController().A().GetOpenFileName(global::Commands.FileDialogMode.Option12, global::Commands.FileFilterKind.Option0);
                if (!string.IsNullOrEmpty(openFileName))
                {
                    // Parsing happens inside the try, so a bad file is reported like a failed update.
                    App.EditHelpers.ReplaceModelCommand command = null;
                    try
                    {
                        Onnx.ModelProto modelProto = Onnx.MessageParserExtensions.ParseFromFile<Onnx.ModelProto>(Onnx.ModelProto.Parser, openFileName);
                        command = new App.EditHelpers.ReplaceModelCommand(nnm, modelProto);
                        aD().g().HUX.Execute(command);
                    }
                    catch (Exception ex)
                    {
                        // When Execute fails after the command was built, Undo is called on it
                        // before the error is shown. When parsing fails, command is still null and
                        // there is nothing to undo.
                        if (command != null)
                            command.Undo();
                        aD().A().NotifyError(String.Format(App.Support2.LocalizedStrings.Error_UpdateNeuralNetworkModelFromOnnx(), nnm.Name, openFileName, ex.Message), false);
                    }
                }
            }
        }

        /// <summary>
        /// Names the element under which this view's state is saved in XML.
        /// </summary>
        protected override String XmlViewStateElementName
        {
            get { return "NeuralNetworkModel"; }
        }

        /// <summary>
        /// True only when something is selected, the selection wraps a NeuralNetworkModel, and that
        /// model reports being owned by SelectionContext. Every other case returns false.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        public bool HasOwnedSelection()
        {
            if (ad() != null)
            {

                App.FunctionBases.NeuralNetworkModel nnm = ad().Item as App.FunctionBases.NeuralNetworkModel;
                if (nnm != null)
                {
                    return nnm.IsOwnedBy(SelectionContext);
                }
            }
            return false;
        }

        /// <summary>
        /// Passes DeleteModel as the after-copy step. The model is therefore removed only after its
        /// XML reached the clipboard; if writing throws first, nothing is deleted.
        /// </summary>
        public void CutSelection(App.Memory.ISessionProvider c)
        {
            WriteSelectionToSession(c, DeleteModel);
        }

        public bool HasSelection()
        {
            return ad() != null;
        }

        // Short names and the names callers use: K adds a model, k adds one from a file, L removes
        // the selected model, m clears its training data, o and P tell whether it can be cut and
        // copied; A cuts, a copies and B pastes through the clipboard.
        public void A(App.Memory.ISessionProvider c) => CutSelection(c);

        public void a(App.Memory.ISessionProvider c) => CopySelection(c);

        public void B(App.Memory.ISessionProvider c) => PasteSelection(c);

        public void K() => AddNewItem();

        public void k() => ImportFromFile();

        public void L() => DeleteSelectedObject();

        public void m() => EditModelProperties();

        public bool o() => HasOwnedSelection();

        public bool P() => HasSelection();

        public void Train() => TrainSelectedModel();

        public void Untrain() => ShowModelDetails();

        public void UpdateFromOnnx() => ImportOnnxModel();

        public void ExportToOnnx() => ExportOnnxModel();

        public void SaveTrainingDataToCsv() => ExportTrainingData();

        /// <summary>
        /// Calls the inherited A overload that takes an item selector. Overload resolution picks it
        /// by argument type, so this never reaches the cut method that shares the name.
        /// </summary>
        public void SetSelector(App.ListViews.IItemSelector<IItemDescriptor> selector) => A(selector);

        public void CopySelection(App.Memory.ISessionProvider c)
        {
            WriteSelectionToSession(c, null);
        }

        /// <summary>
        /// Serializes the selected model inside a root element named Fragment. The model writes
        /// itself with b, and the write context then writes its own part within the same element.
        /// The text goes to the clipboard session, and afterCopy runs only after the session handle
        /// has been disposed.
        /// </summary>
        private void WriteSelectionToSession(App.Memory.ISessionProvider c, Action<App.FunctionBases.NeuralNetworkModel> afterCopy)
        {
            if (ad() != null)
            {
                App.FunctionBases.NeuralNetworkModel nnm = ad().Item as App.FunctionBases.NeuralNetworkModel;
                if (nnm != null)
                {
                    using (StringWriter sw = new StringWriter())
                    {
                        // The XmlWriter is disposed before sw.ToString is called, so all buffered
                        // output is in the string that goes to the clipboard.
                        using (XmlWriter xw = XmlWriter.Create(sw, Parsing.XmlSettings.FragmentWriterSettings))
                        {
                            xw.WriteStartElement("Fragment");
                            Parsing.XmlWriteContext writeContext = new Parsing.XmlWriteContext();
                            nnm.b(xw, writeContext);
                            writeContext.A(xw);
                            xw.WriteEndElement();
                        }

                        using (App.Memory.IClipboardPayload handle = c.GetSession())
                        {
                            handle.SetString(sw.ToString());
                        }
                    }
                    if (afterCopy != null)
                        afterCopy(nnm);
                }
            }
        }

        /// <summary>
        /// Reads the clipboard text and parses it twice. The first pass lets loadContext.ReadItems
        /// walk the whole text. The second pass visits the children of Fragment and builds models
        /// from them using that same loadContext. Each model built is added to the facility through
        /// HUX.Record with a TrainedTimestampCommand and two null arguments.
        /// </summary>
        public void PasteSelection(App.Memory.ISessionProvider c)
        {
            string nnms = null;
            using (App.Memory.IClipboardPayload handle = c.GetSession())
            {
                nnms = handle.GetString();
            }
            if (nnms != null)
            {
                try
                {
                    // A single LoadContext, created with the DQw format, is shared by both passes.
                    // The first pass therefore runs over the whole text before any model is built.
                    AddInContexts.LoadContext loadContext = new AddInContexts.LoadContext(GetController().GetServices(), AddInContexts.LoadContext.ExperimentFormat.DQw);
                    using (StringReader sr = new StringReader(nnms))
                    {
                        using (XmlReader xr = XmlReader.Create(sr, Parsing.XmlSettings.ReaderSettings))
                        {
                            loadContext.ReadItems(xr);
                        }
                    }

                    {
                        using (StringReader sr = new StringReader(nnms))
                        {
                            using (XmlReader xr = XmlReader.Create(sr, Parsing.XmlSettings.ReaderSettings))
                            {
                                // MoveToContent skips the declaration and whitespace so that the
                                // reader stands on the Fragment element.
                                xr.MoveToContent();
                                Parsing.XmlHelper.A(xr, "Fragment", null,
                                    reader =>
                                    {
                                        // The callback returns true when an element became a model
                                        // or when loadContext.c accepted it. It returns false when
                                        // neither handled the element.
                                        App.FunctionBases.NeuralNetworkModel nnm = App.FunctionBases.NeuralNetworkModel.A(reader, loadContext, facility);
                                        if (nnm != null)
                                        {
                                            aD().g().HUX.Record(new App.Support2.TrainedTimestampCommand(facility, nnm), null, null);
                                            return true;
                                        }
                                        else if (loadContext.c(reader))
                                            return true;

                                        return false;
                                    }
                                    );
                            }
                        }
                    }
                }
                catch (Exception ex3)
                {
                    // Failures are only traced, with no message to the user. Models recorded
                    // before the exception stay in the facility.
                    System.Diagnostics.Trace.TraceError("Exception pasting into neural network models view. Message " + ex3.Message + ", Stack trace: " + ex3.StackTrace);
                }
            }
        }

        /// <summary>
        /// Only when disposing is true does the runtime handler get detached, before the base class
        /// disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                    facility.Runtime.RemoveModelChanged(new EventHandler(OnInstanceNamesChanged));
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Used as the after-copy step of a cut. It removes the model with the same command as
        /// DeleteSelectedObject.
        /// </summary>
        private void DeleteModel(App.FunctionBases.NeuralNetworkModel candidate)
        {
            aD().g().HUX.Execute(new Editing.ListBindingCommand(facility, candidate));
        }
    }
}

namespace App.ResourceLogs
{
    /// <summary>
    /// Pairs a name with a string array. The constructor stores its usingNamespaces parameter as
    /// arguments.
    /// </summary>
    internal struct NamedArguments
    {
        public readonly string name;
        public readonly string[] arguments;
        public NamedArguments(string name, string[] usingNamespaces)
        {
            this.name = name;
            this.arguments = usingNamespaces;
        }
    }

    /// <summary>
    /// Keeps items holding the facility objects that belong to the current context, and exposes
    /// them to the UI through bindingSource. SetContext rebuilds the list in full; the facility
    /// event handlers then add or remove single objects, processes or steps. The controller's
    /// selection callback raises the changed event.
    /// </summary>
    internal sealed class ContainerItemsSynchronizer : IDisposable
    {
        private readonly global::Commands.ProjectController controller;
        private readonly AddInRegistry.ExperimentRunner run;
        private readonly App.Model.ListViewModel items;
        private readonly App.ViewStates.EditableBindingList bindingSource;
        private App.Model.PropertyGridContext context;
        private EventHandler changed;
        /// <summary>
        /// Shared by PasteObjects and OnObjectSelected. Each returns early when A() is true, and
        /// otherwise does its work inside a scope opened by b().
        /// </summary>
        private readonly App.ResourceLocations.UpdateLock updateLock = new App.ResourceLocations.UpdateLock(null);

        /// <summary>
        /// Registers seven facility handlers and one controller selection handler. OnItemRemoved
        /// and OnContextItemRemoved go through AddConnectorRemoved; the others go through
        /// AddChangedHandler. Until SetContext runs, context is null.
        /// </summary>
        public ContainerItemsSynchronizer(global::Commands.ProjectController controller, AddInRegistry.ExperimentRunner run)
        {
            this.controller = controller;
            this.run = run;
            this.items = new App.Model.ListViewModel(this.run.GetFacilityModel());
            this.bindingSource = new App.ViewStates.EditableBindingList(this.items, this.controller, this.run.GetFacilityModel());

            this.run.GetFacilityModel().AddChangedHandler(new EventHandler<App.Facility.FacilityModel.ChangeArgs>(OnBindableItemAdded));
            this.run.GetFacilityModel().AddChangedHandler(new EventHandler<App.Facility.FacilityModel.DataRecordEventArgs>(OnBindableItemRemoving));
            this.run.GetFacilityModel().AddChangedHandler(new EventHandler<App.Facility.FacilityModel.CommitArgs>(OnItemAdded));
            this.run.GetFacilityModel().AddConnectorRemoved(new EventHandler<App.Facility.FacilityModel.CommitArgs>(OnItemRemoved));
            this.run.GetFacilityModel().AddChangedHandler(new EventHandler<App.Facility.FacilityModel.PairChangedArgs>(OnItemPositionChanged));
            this.run.GetFacilityModel().AddChangedHandler(new EventHandler<App.Facility.FacilityModel.FunctionEventArgs>(OnContextItemAdded));
            this.run.GetFacilityModel().AddConnectorRemoved(new EventHandler<App.Facility.FacilityModel.FunctionEventArgs>(OnContextItemRemoved));
            this.controller.A(new Action<PropertyGrid.IGridObject>(this.OnObjectSelected));
        }

        /// <summary>
        /// An object is added only when its definition is the current context, compared with ==.
        /// The step handlers compare runtime types instead.
        /// </summary>
        void OnBindableItemAdded(object sender, App.Facility.FacilityModel.ChangeArgs arg)
        {
            if (arg.Object().definition == this.context)
            {
                this.items.Add((App.Model.ObjectInstance)arg.Object());
            }
        }

        /// <summary>
        /// The event arguments are read through a ChangeArgs variable, so removal uses the same
        /// Object() accessor as the add handler.
        /// </summary>
        void OnBindableItemRemoving(object sender, App.Facility.FacilityModel.DataRecordEventArgs arg)
        {
            App.Facility.FacilityModel.ChangeArgs change = arg;
            if (change.Object().definition == this.context)
            {
                this.items.Remove((App.Model.ObjectInstance)change.Object());
            }
        }

        /// <summary>
        /// Removes each step of the process whose definition has the same runtime type as the
        /// context.
        /// </summary>
        private void RemoveSteps(App.Facility.ProcessElement process)
        {
            foreach (App.Tables.StepBase step in process.Steps())
            {
                if (step.definition.GetType() == this.context.GetType())
                    this.items.Remove(step);
            }
        }

        /// <summary>
        /// Adds the matching steps of the process. Unlike SetContext, this never accepts every step
        /// when the context is exactly Step2; the runtime types must be equal.
        /// </summary>
        private void AddSteps(App.Facility.ProcessElement process)
        {
            foreach (App.Tables.StepBase step in process.Steps())
            {
                if (step.definition.GetType() == this.context.GetType())
                    this.items.Add(step);
            }
        }

        /// <summary>
        /// Handles only process instances. With a ProcessElement2 context the process itself is
        /// listed; with a Step2 context its matching steps are listed. Either way, processes bound
        /// to an interface process are skipped.
        /// </summary>
        void OnItemAdded(object sender, App.Facility.FacilityModel.CommitArgs arg)
        {
            if (arg.Instance() is App.Facility.ProcessElement)
            {
                if (this.context is App.Facility.ProcessElement2)
                {
                    if (!(arg.Instance() as App.Facility.ProcessElement).IsInterfaceProcessBound())
                        this.items.Add((App.Model.ObjectInstance)arg.Instance());
                }
                else if (this.context is App.Tables.Step2)
                {
                    App.Facility.ProcessElement process = arg.Instance() as App.Facility.ProcessElement;
                    if (!process.IsInterfaceProcessBound())
                        this.AddSteps(process);
                }
            }
        }

        /// <summary>
        /// Mirrors OnItemAdded, but does not filter by interface binding before calling Remove.
        /// </summary>
        void OnItemRemoved(object sender, App.Facility.FacilityModel.CommitArgs arg)
        {
            if (arg.Instance() is App.Facility.ProcessElement)
            {
                if (this.context is App.Facility.ProcessElement2)
                    this.items.Remove((App.Model.ObjectInstance)arg.Instance());
                else if (this.context is App.Tables.Step2)
                {
                    App.Facility.ProcessElement process = arg.Instance() as App.Facility.ProcessElement;
                    this.RemoveSteps(process);
                }
            }
        }

        /// <summary>
        /// Moves a process within the flat list. When the moved element is not listed yet, it goes
        /// before the first listed process whose RunSpaceIndex exceeds the one reported by e.a().
        /// It is inserted at that found index, or appended when no later process is listed.
        /// </summary>
        private void OnItemPositionChanged(object sender, App.Facility.FacilityModel.PairChangedArgs e)
        {
            if (this.context is App.Facility.ProcessElement2)
            {
                // IndexOf gives -1 when the old element e.First() is not listed.
                int originalIndex = this.items.IndexOf((App.Model.ObjectInstance)e.First());

                int previousIndex = originalIndex;
                // When the element is not listed, it goes before the first later process, or at
                // the end when there is none.
                if (previousIndex == -1)
                {
                    // Example: listed processes with RunSpaceIndex 1, 3 and 5, and e.Second() at
                    // 4. The first match is 5, at position 2, so the new element goes before it.
                    // With 6 there is no match, the result is -1, and Count (3) appends it.
                    // Positions are counted over the processes in items.
                    int oldIdx = Csv.SequenceHelper.A(this.items.OfType<App.Facility.ProcessElement>(), (o => (o.RunSpaceIndex > e.Second().RunSpaceIndex)));
                    previousIndex = oldIdx != -1 ? oldIdx : this.items.Count;
                }

                // remove the item from its original position
                if (originalIndex != -1)
                    this.items.RemoveAt(originalIndex);

                // This is reached with a valid index in every case. A listed element has its place
                // taken at the same index: [A,B,C] with B moved gives [A,new,C]. A bound
                // replacement is removed but not inserted.
                if (previousIndex != -1)
                {
                    if (!e.Second().IsInterfaceProcessBound())
                        this.items.Insert(previousIndex, (App.Model.ObjectInstance)e.Second());
                }
            }
            else if (this.context is App.Tables.Step2)
            {
                // With a Step2 context, all matching steps of the old process are removed, and the
                // new process's matching steps are added at the end of the list.
                this.RemoveSteps(e.First());
                if (!e.Second().IsInterfaceProcessBound())
                    this.AddSteps(e.Second());
            }
        }

        /// <summary>
        /// Single steps are tracked only in a Step2 context, and only when the step definition's
        /// runtime type equals the context's type.
        /// </summary>
        void OnContextItemAdded(object sender, App.Facility.FacilityModel.FunctionEventArgs arg)
        {
            if (this.context is App.Tables.Step2 && arg.Step().definition.GetType() == this.context.GetType())
            {
                this.items.Add((App.Model.ObjectInstance)arg.Step());
            }
        }

        void OnContextItemRemoved(object sender, App.Facility.FacilityModel.FunctionEventArgs arg)
        {
            if (this.context is App.Tables.Step2 && arg.Step().definition.GetType() == this.context.GetType())
            {
                this.items.Remove((App.Model.ObjectInstance)arg.Step());
            }
        }

        public System.ComponentModel.IBindingList GetBindingSource()
        {
            return this.bindingSource;
        }

        /// <summary>
        /// Event raising is switched off during the rebuild, and one ResetBindings call follows, so
        /// the UI sees a single refresh. Elements and connectors are matched by definition. Every
        /// unbound process is added for a ProcessElement2 context. Steps are added when their
        /// definition type matches, or for any type when the context is exactly Step2.
        /// </summary>
        public void SetContext(App.Model.PropertyGridContext selectionContext)
        {
            this.context = selectionContext;

            items.RaiseListChangedEvents = false;
            items.Clear();
            items.SetDataView(selectionContext);
            foreach (App.Facility.AttachedObjectType obj in run.GetFacilityModel().Elements2)
            {
                if (obj.definition == selectionContext)
                    items.Add((App.Model.ObjectInstance)obj);
            }

            foreach (App.Containers.FacilityNode obj in run.GetFacilityModel().Connectors)
            {
                if (obj.definition == selectionContext)
                    items.Add((App.Model.ObjectInstance)obj);
            }
            foreach (App.Facility.ProcessElement obj in run.GetFacilityModel().Experiments2)
            {
                if (!obj.IsInterfaceProcessBound())
                {
                    if (selectionContext is App.Facility.ProcessElement2)
                    {
                        items.Add((App.Model.ObjectInstance)obj);
                    }

                    if (selectionContext is App.Tables.Step2)
                    {
                        foreach (App.Tables.StepBase child in obj.Steps())
                        {
                            if (selectionContext is App.Tables.Step2
                                    && (selectionContext.GetType() == child.definition.GetType() || selectionContext.GetType() == typeof(App.Tables.Step2)))
                            {
                                items.Add(child);
                            }
                        }
                    }
                }
            }
            items.RaiseListChangedEvents = true;
            items.ResetBindings();
        }

        /// <summary>
        /// Formats the object count and the context name, for example 12 items of a context.
        /// Returns null before any context is set.
        /// </summary>
        public String GetSummaryText()
        {
            if (context != null)
            {
                return string.Format(App.Support2.LocalizedStrings.ObjectListWindowTitle(), items.Count, context.Name);
            }
            return null;
        }

        /// <summary>
        /// Turns the chosen objects into a selection. The all-of-one-kind checks run on the raw
        /// items, while candidates keeps only grid objects, each passed through ResolveCandidate.
        /// Candidates is a lazy query, so Any and the foreach each run ResolveCandidate again.
        /// Objects that are all elements go to the scene view, all steps or all processes go to the
        /// step panel, and anything else goes to controller.A.
        /// </summary>
        public void PasteObjects(Object[] selectedItems)
        {
            if (updateLock.A())
                return;
            using (App.ResourceLocations.UpdateLock.UpdateScope scope = updateLock.b())
            {
                if ((selectedItems != null) && (selectedItems.Length > 0))
                {
                    bool isSelectable = selectedItems.All(s => s is App.Facility.AttachedObjectType);
                    bool isBindable = selectedItems.All(s => s is App.Facility.ProcessElement);
                    bool isChildItem = selectedItems.All(s => ((s is App.Tables.StepBase)));
                    IEnumerable<PropertyGrid.IGridObject> candidates = selectedItems.OfType<PropertyGrid.IGridObject>().Select(this.ResolveCandidate);
                    if (candidates.Any())
                    {
                        App.Adapters2.SceneView sceneView = this.controller.FindViewForKey(this.run);
                        App.Caching.StepSetPanel stepPanel = this.controller.GetStepSetPanelFor(this.run);
                        // When the scene view is missing, an all-element selection falls through
                        // the checks that follow and reaches controller.A.
                        if (sceneView != null && isSelectable)
                        {
                            using (IDisposable focusActivation = this.controller.BeginSelectionBatch())
                            {
                                sceneView.GetProject().ClearSelection();
                                // The scene selection is cleared, then every resolved candidate
                                // that is a positioned object is added. Other candidates are
                                // dropped.
                                foreach (AgentPopulations.IPositionedObject os in candidates.OfType<AgentPopulations.IPositionedObject>())
                                {
                                    sceneView.GetProject().AddToSelection(os);
                                }
                            }
                        }
                        else if (stepPanel != null && isChildItem)
                        {
                            using (IDisposable focusActivation = this.controller.BeginSelectionBatch())
                            {
                                stepPanel.Document.U();
                                foreach (App.Tables.StepBase step in selectedItems.OfType<App.Tables.StepBase>())
                                {
                                    // Each step is passed with its own process. The ownership flag
                                    // is true when that process belongs to this run's facility.
                                    stepPanel.Document.A(step.Process, step, Dorvetec.Containers.StepExitType.None, step.Process.IsOwnedBy(this.run.GetFacilityModel()), false, true, false);
                                }
                            }
                        }
                        else if (stepPanel != null && isBindable)
                        {
                            using (IDisposable focusActivation = this.controller.BeginSelectionBatch())
                            {
                                stepPanel.Document.U();
                                foreach (App.Facility.ProcessElement process in selectedItems.OfType<App.Facility.ProcessElement>())
                                {
                                    // Processes are passed with a null step and their own
                                    // ownership flag.
                                    stepPanel.Document.A(process, null, Dorvetec.Containers.StepExitType.None, process.IsOwnedBy(this.run.GetFacilityModel()), false, true, false);
                                }
                            }
                        }
                        else
                        {
                            controller.A(candidates, run.GetFacilityModel());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The selected object is not used. Every selection made outside a locked scope raises the
        /// changed event once.
        /// </summary>
        private void OnObjectSelected(PropertyGrid.IGridObject candidateSelection)
        {
            if (updateLock.A()) return;
            using (App.ResourceLocations.UpdateLock.UpdateScope scope = updateLock.b())
            {
                this.RaiseChanged();
            }
        }

        /// <summary>
        /// Adds the handler without a lock. If another thread changes the field between the read
        /// and CompareExchange, the swap fails and returns the newer delegate, and the loop
        /// combines the handler with that one. For example, H1 read while another thread stores
        /// H1+H2 gives a retry that stores H1+H2 plus the new handler.
        /// </summary>
        public void AddChangeHandler(EventHandler handler)
        {
            EventHandler current = this.changed;
            EventHandler captured;
            do
            {
                captured = current;
                EventHandler combined = (EventHandler)Delegate.Combine(captured, handler);
                current = Interlocked.CompareExchange(ref this.changed, combined, captured);
            } while (current != captured);
        }

        /// <summary>
        /// Same retry loop as AddChangeHandler, using Delegate.Remove. Removing a handler that is
        /// not present leaves the delegate unchanged.
        /// </summary>
        public void RemoveChangeHandler(EventHandler handler)
        {
            EventHandler current = this.changed;
            EventHandler captured;
            do
            {
                captured = current;
                EventHandler reduced = (EventHandler)Delegate.Remove(captured, handler);
                current = Interlocked.CompareExchange(ref this.changed, reduced, captured);
            } while (current != captured);
        }

        /// <summary>
        /// Calls the handlers with this as sender and EventArgs.Empty, and does nothing when none
        /// are registered.
        /// </summary>
        private void RaiseChanged()
        {
            if (this.changed != null)
                this.changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gives the instance name for ObjectInstance values and null for anything else, including
        /// null.
        /// </summary>
        public string GetInstanceName(Object objectSelected)
        {
            App.Model.ObjectInstance ye = objectSelected as App.Model.ObjectInstance;
            if (ye != null)
            {
                return ye.InstanceName;
            }
            return null;
        }

        /// <summary>
        /// Passes the object to the controller's ActivateViewElement for this run, with a null
        /// third argument. A null controller makes this do nothing.
        /// </summary>
        public void DeleteObject(Object addedObject)
        {
            if (controller != null)
            {
                this.controller.ActivateViewElement(this.run, addedObject, null);
            }
        }

        /// <summary>
        /// Detaches the controller selection handler registered in the constructor, then disposes
        /// the item list.
        /// </summary>
        public void Dispose()
        {
            controller.a(new Action<PropertyGrid.IGridObject>(this.OnObjectSelected));
            items.Dispose();
        }

        /// <summary>
        /// Uses the run's replacement for a grid object when there is one, and the object itself
        /// otherwise.
        /// </summary>
        private PropertyGrid.IGridObject ResolveCandidate(PropertyGrid.IGridObject candidate)
        {
            return this.run.ResolveReplacement(candidate) ?? candidate;
        }
    }
}

namespace App.Drawing
{
    /// <summary>
    /// A scene view over an ObjectView. It answers ownership questions through the project's
    /// process and element lists, offers selection and keys to named views first, and reports its
    /// selected elements wrapped with table rows for the property grid.
    /// </summary>
    internal class OperationalFacilityView : App.Adapters2.SceneView
    {
        private App.Adapters2.SceneView.INamedViews namedViews;
        public OperationalFacilityView(App.Tokens.ObjectView view) : base(view)
        {
        }

        /// <summary>
        /// Unwraps first, so wrappers from SelectedObjects are recognized. Nodes are looked up in
        /// the process list and elements in the element list. Chart settings and path segments are
        /// resolved through Cm() and CG() and checked again. The cast requires RenameLayer to
        /// return an ObjectHost.
        /// </summary>
        public override bool OwnsObject(Object candidate)
        {
            candidate = this.Unwrap(candidate);
            if ((candidate is App.Containers.FacilityNode))
            {
                return ((ObjectHost)this.RenameLayer()).X().GetProcesses().Contains(candidate as App.Containers.FacilityNode);
            }
            if ((candidate is App.Facility.AttachedObjectType))
            {
                return ((ObjectHost)this.RenameLayer()).X().GetElements().Contains(candidate as App.Facility.AttachedObjectType);
            }
            if ((candidate is AgentModel.ChartSettings))
            {
                return OwnsObject((candidate as AgentModel.ChartSettings).Cm());
            }
            if ((candidate is AgentModel.IPathSegment))
            {
                return OwnsObject((candidate as AgentModel.IPathSegment).CG());
            }
            return base.OwnsObject(candidate);
        }

        /// <summary>
        /// Named view navigation gets the first try; the base class selects only when TryGoTo
        /// returns false.
        /// </summary>
        public override bool SelectObject(Object candidate, string viewName)
        {
            candidate = this.Unwrap(candidate);
            if (App.ListViews.NamedViewSelection.TryGoTo(this.RenameLayer(), this.GetViewControl(), candidate))
            {
                return true;
            }
            return base.SelectObject(candidate, viewName);
        }

        /// <summary>
        /// Returns the element inside a GridObjectWrapper. Every other value passes through
        /// unchanged.
        /// </summary>
        private object Unwrap(object candidate)
        {
            if (!(candidate is App.Caching.GridObjectWrapper))
                return candidate;
            return (candidate as App.Caching.GridObjectWrapper).GetWrappedObject();
        }

        /// <summary>
        /// Declared with new, so calls made through a SceneView reference still reach the base
        /// RenameLayer. The result is null when the project is not an ObjectView.
        /// </summary>
        public new App.Tokens.ObjectView RenameLayer()
        {
            return this.GetProject() as App.Tokens.ObjectView;
        }

        public App.Tokens.ObjectView GetPlanningObjectView() => RenameLayer();

        public override string XmlElementName
        {
            get { return "OperationalFacility"; }
        }

        public override bool SupportsPerViewVisibilitySetup
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The key and modifiers become one character, which is offered to the named views first.
        /// The base class handles the key only when they decline it.
        /// </summary>
        public override bool HandleKey(App.ListViews.ColumnFlags key, App.ListViews.ColumnFlags modifiers, App.Model2.IConstructionHost host)
        {
            char byKey = this.GetCharFromKey(key, modifiers);
            if (NamedViews.HandleKey(byKey))
            {
                return true;
            }
            return base.HandleKey(key, modifiers, host);
        }

        public override string Description
        {
            get
            {
                return App.Support2.LocalizedStrings.OperationalFacilityViewDescription();
            }
        }

        /// <summary>
        /// Maps each base selection to an element: directly, or through Cm() or CG(), with null for
        /// everything else. Csv.SequenceHelper.a is applied before the list is built. Each element
        /// is then wrapped with the rows that BuildRunSpace returns for its instance name, using
        /// the tables of EditorContext.ActiveRun rather than this view's project.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<object> SelectedObjects
        {
            get
            {
                List<App.Facility.AttachedObjectType> filteredSelection = new List<App.Facility.AttachedObjectType>(
                    Csv.SequenceHelper.a(base.SelectedObjects
                   .Select(s =>
                   {
                       if (s is App.Facility.AttachedObjectType)
                           return s as App.Facility.AttachedObjectType;
                       if (s is AgentModel.ChartSettings)
                           return (s as AgentModel.ChartSettings).Cm();
                       if (s is AgentModel.IPathSegment)
                           return (s as AgentModel.IPathSegment).CG();
                       return null;
                   })));
                List<App.Caching.GridObjectWrapper> newSelections = new List<App.Caching.GridObjectWrapper>();
                foreach (App.Facility.AttachedObjectType obj in filteredSelection)
                {
                    App.Definitions.RefSetCache references = EditorContext.ActiveRun.GetFacilityModel().GetTables().BuildRunSpace(obj.InstanceName);
                    newSelections.Add(new App.Caching.GridObjectWrapper(obj, references.GetRows()));
                }
                return newSelections;
            }
        }

        /// <summary>
        /// Built on first use and cached. Display options are fetched through GetDisplayOptions,
        /// which reads the view control.
        /// </summary>
        public override App.Adapters2.SceneView.INamedViews NamedViews
        {
            get
            {
                if (namedViews == null)
                    namedViews = new App.ListViews.NamedViewsFactory.NamedViewsFactoryContext(this.RenameLayer(), this.GetDisplayOptions, null, false);

                return namedViews;
            }
        }

        private global::Commands.IDisplayOptions GetDisplayOptions()
        {
            return this.GetViewControl();
        }

    }
}

namespace App.Caching
{
    /// <summary>
    /// Stands in for an element in the property grid. Naming and descriptions are forwarded to the
    /// element, and property items are added for each table row captured when the wrapper was made.
    /// </summary>
    internal class GridObjectWrapper : PropertyGrid.IGridObject
    {
        private App.Facility.AttachedObjectType target;

        App.Definitions.RowRef[] rows;
        public GridObjectWrapper(App.Facility.AttachedObjectType selection, App.Definitions.RowRef[] types)
        {
            this.target = selection;
            this.rows = types;
        }

        internal App.Facility.AttachedObjectType GetWrappedObject()
        {
            return this.target;
        }

        public string GetGridObjectClassName()
        {
            return target.GetGridObjectClassName();
        }

        public string GetGridObjectDescription()
        {
            return target.GetGridObjectDescription();
        }

        public string GetGridObjectInstanceName()
        {
            return target.GetGridObjectInstanceName();
        }

        /// <summary>
        /// Null rows leave the list unchanged. nextViewOrder starts at 1000 and is passed by ref,
        /// so each table continues the numbering where the previous one stopped: a first table
        /// adding three items leaves 1003 for the second.
        /// </summary>
        public PropertyGrid.GridItemList GetGridPropertyItemList(PropertyGrid.GridItemList returnPropertyList, App.Model.PropertyGridContext selectionContext)
        {
            if (rows != null)
            {
                int nextViewOrder = 1000;
                foreach (App.Definitions.RowRef t in rows)
                {
                    t.Table.bz().AttachValueHandlers(returnPropertyList, selectionContext, t.Row, (string)null, App.Definitions.TableGridBinder.ValueMode.Plan, ref nextViewOrder);
                }
            }
            return returnPropertyList;
        }

    }

}

namespace App.Drawing
{
    /// <summary>
    /// Shows one of five plan result lists chosen by summaryType. summaryType is derived from the
    /// selected report's path and is stored on the run alongside the report name.
    /// </summary>
    internal class ResourceSummaryView : App.Caching.ClassifiedReport
    {
        private AddInRegistry.ExperimentRunner run;

        [System.Reflection.Obfuscation(Exclude = true)]
        public enum SummaryDataType
        {
            ResourceUsage,
            ResourceState,
            ResourceCapacity,
            Constraints,
            Transport
        }
        SummaryDataType summaryType;
        public ResourceSummaryView(global::Commands.ProjectController cpd, AddInRegistry.ExperimentRunner model) : base(cpd)
        {
            this.run = model;
            // Subscribes to all five lists. OnSummaryListChanged then ignores every list except
            // the one that matches summaryType.
            this.run.PlanResultsWriter().C().ListChanged += OnSummaryListChanged;
            this.run.PlanResultsWriter().c().ListChanged += OnSummaryListChanged;
            this.run.PlanResultsWriter().D().ListChanged += OnSummaryListChanged;
            this.run.PlanResultsWriter().d().ListChanged += OnSummaryListChanged;
            this.run.PlanResultsWriter().E().ListChanged += OnSummaryListChanged;
            this.ApplyReportName(run.GetResourceDispatchList());
        }

        /// <summary>
        /// A reset of the shown summary list tells the viewer that the report changed, so it builds
        /// the report again from the new data.
        /// </summary>
        private void a() => OnReportChanged();
        /// <summary>
        /// Only Reset events from the list that matches the active type cause a rebuild. For
        /// example, with Constraints active, a reset of d() rebuilds the report, while a reset of
        /// C() or an item added to d() is ignored.
        /// </summary>
        void OnSummaryListChanged(object sender, ListChangedEventArgs e)
        {
            // filter by active report
            if (e.ListChangedType == ListChangedType.Reset)
            {
                if (this.summaryType == SummaryDataType.ResourceUsage && sender == this.run.PlanResultsWriter().C())
                    this.a();
                else if (this.summaryType == SummaryDataType.ResourceState && sender == this.run.PlanResultsWriter().c())
                    this.a();
                else if (this.summaryType == SummaryDataType.ResourceCapacity && sender == this.run.PlanResultsWriter().D())
                    this.a();
                else if (this.summaryType == SummaryDataType.Constraints && sender == this.run.PlanResultsWriter().d())
                    this.a();
                else if (this.summaryType == SummaryDataType.Transport && sender == this.run.PlanResultsWriter().E())
                    this.a();
            }
        }

        /// <summary>
        /// Any value outside the five named types falls back to the resource usage list C().
        /// </summary>
        public override object SummaryData
        {
            get
            {
                switch (summaryType)
                {
                    case SummaryDataType.ResourceUsage:
                        return this.run.PlanResultsWriter().C();
                    case SummaryDataType.ResourceState:
                        return this.run.PlanResultsWriter().c();
                    case SummaryDataType.ResourceCapacity:
                        return this.run.PlanResultsWriter().D();
                    case SummaryDataType.Constraints:
                        return this.run.PlanResultsWriter().d();
                    case SummaryDataType.Transport:
                        return this.run.PlanResultsWriter().E();
                    default:
                        return this.run.PlanResultsWriter().C();
                }
            }
        }

        protected override AddInRegistry.ExperimentRunner Model
        {
            get
            {
                return run;
            }
        }

        /// <summary>
        /// The type is the name of the report's parent directory. For
        /// "Reports/Transport/Summary.xml" that is "Transport", which is passed through
        /// CsvEscaping.a and parsed ignoring case. A numeric result such as "3" also parses, as
        /// Constraints. A blank name or a failed parse keeps ResourceUsage.
        /// </summary>
        private void ApplyReportName(string reportName)
        {
            // default
            summaryType = SummaryDataType.ResourceUsage;
            if (!string.IsNullOrWhiteSpace(reportName))
            {
                string typeName = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(reportName));
                SummaryDataType st = SummaryDataType.ResourceUsage;
                if (Enum.TryParse(App.ResourceLocations.CsvEscaping.a(typeName), true, out st))
                    summaryType = st;
            }
        }

        protected override string SelectedReportImpl
        {
            get
            {
                return run.GetResourceDispatchList();
            }
            // ApplyReportName runs first, so the type stored with SetResourceUsage is the one
            // derived from the new name. SelectedReportClassification later reads that stored
            // type.
            set
            {
                ApplyReportName(value);
                run.SetResourceUsage(summaryType.ToString());
                run.SetResourceDispatchList(value);
            }
        }

        protected override string SelectedReportClassification
        {
            get
            {
                return run.GetResourceUsage();
            }
        }
    }
}
