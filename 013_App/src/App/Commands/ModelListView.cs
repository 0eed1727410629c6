/*
 * Backs the project's models list. ModelListView turns operations on the item from ad() into
 * prompts and undoable actions: open, delete, rename, clear, protected views, details, copy and
 * paste. ItemDescriptorBindingList keeps its Items in step with the data source's add, rename and
 * remove notifications. Copy writes the selected ExperimentRunner inside a Fragment element and
 * hands the text, or a temporary file name, to a session. Paste reads that text back in separate
 * passes, and PasteContext accepts models only after a LicenseInfo attribute passes the
 * export-settings check. DeleteModelAction and AddModelAction keep the removal data that lets
 * those changes be reversed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvetec;
using AddInContexts;
using AddInRegistry;
using App.Commands;
using App.Diagnostics;
using App.Drawing;
using App.EditHelpers;
using App.Memory;
using App.Support2;
using Commands;
using Csv;
using Displays;
using Engine;
using Parsing;

namespace App.Commands {
    /// <summary>
    /// Menu entry whose kind follows from the constructor that built it: the parameterless one
    /// gives a separator with null text, the text-only one a header, the one taking a bool a check
    /// box, and the rest plain command items. Every field except description is readonly, so
    /// SetDescription is the only way to change an item after construction.
    /// </summary>
    internal class CommandMenuItem : IMenuItem {
        public CommandMenuItem(string text, Dorvetec.Subdermal.DorvetecCommand command,
            object commandParameter) {
            this.text = text;
            this.command = command;
            this.commandParameter = commandParameter;
        }

        public CommandMenuItem(string text, Dorvetec.Subdermal.DorvetecCommand command,
            object commandParameter, string description) : this(text, command, commandParameter) {
            this.SetDescription(description);
        }

        /// <summary>
        /// Chains through the description constructor, so the description is stored whole and is
        /// not split into short and long parts; closeMenuOnClick is the one constructor argument
        /// here that can turn off closing on click.
        /// </summary>
        public CommandMenuItem(string text, Dorvetec.Subdermal.DorvetecCommand command, object commandParameter, bool isChecked, string description = null,
            bool closeMenuOnClick = true, System.Drawing.Image image = null) : this(text, command, commandParameter, description) {
            isCheckBox = true;
            this.isChecked = isChecked;
            this.closeMenuOnClick = closeMenuOnClick;
            this.image = image;
        }

        public CommandMenuItem(string text, Dorvetec.Subdermal.DorvetecCommand command, object commandParameter, System.Drawing.Image image) : this(text,
            command, commandParameter) {
            this.image = image;
        }

        /// <summary>
        /// Splits description at its first line break. With "Copy\nCopies the model",
        /// ShortDescription becomes "Copy" and Description becomes "Copies the model". Text with no
        /// break becomes the Description alone and leaves ShortDescription null, and a null
        /// description leaves both null.
        /// </summary>
        public CommandMenuItem(string text, Dorvetec.Subdermal.DorvetecCommand command, object commandParameter, string description, System.Drawing.Image image) :
            this(text, command, commandParameter, image) {
            if (description != null) {
                // A count of 2 stops after the first separator, so any later line breaks stay
                // inside the long description.
                string[] parts = description.Split(lineSeparators, 2, System.StringSplitOptions.None);
                if (parts.Length == 2) {
                    shortDescription = parts[0];
                    this.SetDescription(parts[1]);
                }
                else {
                    this.SetDescription(description);
                }
            }
        }

        /// <summary>
        /// Text stays null here, so IsSeparator reports true for this item.
        /// </summary>
        public CommandMenuItem() {
        }

        /// <summary>
        /// Header items carry only their text; command, parameter, description and image all stay
        /// null.
        /// </summary>
        public CommandMenuItem(string text) {
            this.text = text;
            isHeader = true;
        }

        public string Text {
            get {
                return text;
            }
        }

        public string Description {
            get {
                return description;
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetDescription(string value) {
            description = value;
        }

        public string ShortDescription {
            get {
                return shortDescription;
            }
        }

        public Dorvetec.Subdermal.DorvetecCommand Command {
            get {
                return command;
            }
        }

        public object CommandParameter {
            get {
                return commandParameter;
            }
        }

        /// <summary>
        /// Derived rather than stored: any item whose text is null counts as a separator, including
        /// one built through a command constructor with null text.
        /// </summary>
        public bool IsSeparator {
            get {
                return text == null;
            }
        }

        public bool IsHeader {
            get {
                return isHeader;
            }
        }

        public bool IsCheckBox {
            get {
                return isCheckBox;
            }
        }

        public bool Checked {
            get {
                return isChecked;
            }
        }

        public bool CloseMenuOnClick {
            get {
                return closeMenuOnClick;
            }
        }

        public System.Drawing.Image Image {
            get {
                return image;
            }
        }

        System.Drawing.Image IMenuItem.Icon => Image;

        private readonly string text;

        private readonly string shortDescription;

        private readonly Dorvetec.Subdermal.DorvetecCommand command;

        private readonly object commandParameter;

        private readonly bool isCheckBox;

        private readonly bool isChecked;

        private readonly bool isHeader;

        private readonly System.Drawing.Image image;

        /// <summary>
        /// Listing "\n" next to Environment.NewLine lets a bare line feed split the description
        /// even where the platform line ending is "\r\n".
        /// </summary>
        static string[] lineSeparators = new string[] {
            System.Environment.NewLine,
            "\n"
        };

        private string description;

        /// <summary>
        /// The initializer runs for every constructor, so only the check-box constructor can make a
        /// click leave the menu open.
        /// </summary>
        private readonly bool closeMenuOnClick = true;
    }
}

namespace App.ListViews {
    /// <summary>
    /// List view over the project's models. The selection-based operations read ad().Item as an
    /// ExperimentRunner and do nothing when ad() is null, and most of them stop silently when
    /// aD().TryPromptForName returns false.
    /// </summary>
    internal class ModelListView : ListViewBase<IItemDescriptor> {
        /// <summary>
        /// Items is built over the same data source that is stored here, so the list holds the
        /// source's models from the start and follows its later changes.
        /// </summary>
        public ModelListView(ProjectController controller, AddInDataSource source) : base(controller) {
            dataSource = source;
            Items = new ItemDescriptorBindingList(dataSource);
        }

        protected override System.ComponentModel.IBindingList ListViewItemsCore {
            get {
                return Items;
            }
        }

        /// <summary>
        /// A new list is built on each call, so a caller that changes the returned list does not
        /// affect later calls.
        /// </summary>
        public override List<string> AdditionalFieldNames {
            get {
                return new List<string>() { "ObjectType", "Description" };
            }
        }

        public override string Description {
            get {
                return LocalizedStrings.ModelsViewDescription();
            }
        }

        protected override string XmlViewStateElementName {
            get {
                return "Models";
            }
        }

        /// <summary>
        /// While aD().IsRefreshSuppressed() is true, newly added items are not selected; otherwise
        /// the base class decides.
        /// </summary>
        protected override bool SelectWhenAdded(IItemDescriptor item) {
            if (aD().IsRefreshSuppressed()) {
                return false;
            } else {
                return base.SelectWhenAdded(item);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        private ExportSettings GetExportSettings() {
            return eIB.GetEngine();
        }

        /// <summary>
        /// Makes the item the active run first, then switches to the facility model view for it.
        /// </summary>
        public void OpenSelected() {
            if (ad() != null) {
                ExperimentRunner model = ad().Item as ExperimentRunner;
                aD().SetActiveRun(model);
                aD().ShowModelView(Dorvetec.DorvetecEnums.ModelViewType.Facility);
            }
        }

        /// <summary>
        /// The prompt must succeed first; the removal is then handed to HUX.Execute as a
        /// DeleteModelAction so that it can be undone.
        /// </summary>
        public void DeleteSelected() {
            if (ad() != null) {
                if (!aD().TryPromptForName(ad().Item as ExperimentRunner)) {
                    return;
                }

                aD().GetProjectContext().HUX.Execute(
                    new ModelListView.DeleteModelAction(aD(), ad().Item as ExperimentRunner));
            }
        }

        public void RenameSelected() {
            if (ad() != null) {
                this.Rename(ad().Item as ExperimentRunner);
            }
        }

        /// <summary>
        /// Needs both a successful TryPromptForName and a host window to prompt in. A null answer
        /// from PromptForString, or a null result from SaveAndGetPath, ends the method without
        /// recording anything. The RenameCommand carries the value returned by SaveAndGetPath, not
        /// the raw input.
        /// </summary>
        private void Rename(ExperimentRunner model) {
            if (aD().TryPromptForName(model) && aD().GetHostWindow() != null) {
                string input = aD().GetHostWindow()
                    .PromptForString(LocalizedStrings.jk(), LocalizedStrings.NewModelPasswordPrompt(), string.Empty, null);
                if (input != null) {
                    string newValue = model.SaveAndGetPath(input);
                    if (newValue != null) {
                        aD().GetProjectContext().HUX.Record(
                            new RenameCommand(model, newValue), null, null);
                        // The notice appears only when, after the change, the model reports
                        // IsEditable and not IsLocked2.
                        if (model.IsEditable() && !model.IsLocked2()) {
                            aD().GetHostWindow().NotifyInformation(LocalizedStrings.AfterModelProtectMessage(), false);
                        }
                    }
                }
            }
        }

        public void ClearSelected() {
            if (ad() != null) {
                this.Clear(ad().Item as ExperimentRunner);
            }
        }

        /// <summary>
        /// The two steps are independent. A ChangeNameCommand with the value from GetNextFileName
        /// is recorded only when that value is non-null. The run is released through
        /// aD().ReleaseRun whenever the facility model has protected views that are not blank;
        /// whitespace-only views count as blank.
        /// </summary>
        private void Clear(ExperimentRunner model) {
            if (aD().TryPromptForName(model)) {
                string newValue = model.GetNextFileName();
                if (newValue != null) {
                    aD().GetProjectContext().HUX.Record(
                        new ChangeNameCommand(model, newValue), null, null);
                }

                if (!string.IsNullOrWhiteSpace(model.GetFacilityModel().GetProtectedViews())) {
                    aD().ReleaseRun(model);
                }
            }
        }

        /// <summary>
        /// Does nothing unless aD().GetEngine().BO() is true. The prompt starts from the current
        /// protected views, and a non-null answer goes to HUX.ChangeValue together with the old
        /// value, so the change can be reversed to the previous string.
        /// </summary>
        public void EditProtectedView() {
            if (!aD().GetEngine().BO()) {
                return;
            }

            ExperimentRunner model = this.ad()
                ?.Item as ExperimentRunner;
            if (model != null && aD().TryPromptForName(model)) {
                string views = aD().GetHostWindow().PromptForText(LocalizedStrings.SetProtectedViewsTitle, LocalizedStrings.SetProtectedViewsPrompt,
                    model.GetFacilityModel().GetProtectedViews(), ModelViewManager.FullLayout, LocalizedStrings.SetProtectedViewsResetDescription);
                if (views != null) {
                    // The setter delegate is created on first use and cached in
                    // ProtectedViewsHolder.setterDelegate, so later calls pass the same delegate
                    // instance.
                    aD().GetProjectContext().HUX.ChangeValue<string, ExperimentRunner>(model, "protected views",
                        model.GetFacilityModel().GetProtectedViews(), views,
                        (ProtectedViewsHolder.setterDelegate ?? (ProtectedViewsHolder.setterDelegate =
                            ProtectedViewsHolder.Instance.SetProtectedView)));
                }
            }
        }

        /// <summary>
        /// The AddObjectCommand pairs the model's facility model with aD().GetProjectContext().A()
        /// and runs through HUX.Execute, and only after the prompt succeeds.
        /// </summary>
        public void ShowSelectedDetails() {
            if (ad() != null) {
                ExperimentRunner model = ad().Item as ExperimentRunner;
                if (aD().TryPromptForName(model)) {
                    aD().GetProjectContext().HUX.Execute(
                        new AddObjectCommand(aD().GetProjectContext().A(), model.GetFacilityModel()));
                }
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool HasSelection() {
            return ad() != null;
        }

        /// <summary>
        /// Copy followed by deletion: DeleteModel is passed as afterCopy, so the model is removed
        /// through an undoable DeleteModelAction once CopyToSession finishes. A failed
        /// eIB.TryPromptForName stops before anything is copied. An item that is not an
        /// ExperimentRunner skips that check, and CopyToSession then does nothing.
        /// </summary>
        public void ExportModels(ISessionProvider sessionProvider) {
            ExperimentRunner model = this.ad()
                ?.Item as ExperimentRunner;
            if (model != null && !eIB.TryPromptForName(model)) {
                return;
            }

            this.CopyToSession(sessionProvider,
                new System.Action<ExperimentRunner>(
                    this.DeleteModel), null);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool CanEdit() {
            return ad() != null;
        }

        /// <summary>
        /// Plain copy with no afterCopy step; configureWriter can adjust the ModelWriter before
        /// SetForClipboard(true) is applied.
        /// </summary>
        public void ExportModels(ISessionProvider sessionProvider, System.Action<XmlWriteContext> configureWriter = null) {
            CopyToSession(sessionProvider, null, configureWriter);
        }

        /// <summary>
        /// Serializes the model and stores the result in the session from sessionProvider. With a
        /// host window, output goes to a temporary file and the session receives the file name;
        /// without one, output is built in memory and the session receives the text itself. A model
        /// for which IsEditable is true is refused with a notice before anything is written.
        /// </summary>
        private void CopyToSession(ISessionProvider sessionProvider, System.Action<ExperimentRunner> afterCopy, System.Action<XmlWriteContext> configureWriter) {
            if (ad() != null) {
                ExperimentRunner model = ad().Item as ExperimentRunner;
                if (model != null && aD().TryPromptForName(model)) {
                    if (model.IsEditable()) {
                        aD().GetHostWindow()?.NotifyInformation(LocalizedStrings.NotifyModelMustBeUnprotectedForCopy(), false);
                        return;
                    }

                    string text = null;
                    byte[] data = null;
                    bool useFile = false;

                    string fileName = null;
                    // useFile depends only on whether a host window exists; the file name is
                    // passed by ref, so OpenOutputWriter can replace it.
                    if (eIB.GetHostWindow() != null) {
                        useFile = true;
                        fileName = eIB.GetHostWindow().GetTemporaryFileName(FileDialogMode.Option7);
                    }

                    ModelWriter writer = new ModelWriter();
                    if (configureWriter != null) {
                        configureWriter(writer);
                    }

                    // Applied after configureWriter, so the callback cannot switch this setting
                    // off.
                    writer.SetForClipboard(true);
                    using (var output = eIB.OpenOutputWriter(useFile, ref fileName)) {
                        using (var buffer = new ew(output)) {
                            using (var xmlWriter = System.Xml.XmlWriter.Create(buffer, XmlSettings.FragmentWriterSettings)) {
                                // PasteModels later reads this element back by its "Fragment"
                                // name, taking the LicenseInfo attribute and then the models
                                // inside it.
                                xmlWriter.WriteStartElement("Fragment");
                                XmlHelper.a(xmlWriter, "LicenseInfo", this.GetExportSettings().BY());
                                model.A(xmlWriter, writer, null, null);
                                writer.A(xmlWriter);
                                xmlWriter.WriteEndElement();
                            }

                            // Read only after the XmlWriter's using block has ended, because
                            // disposing the XmlWriter flushes its pending output into buffer.
                            data = buffer.HsH;
                            if (useFile) {
                                eX.A(output, data, writer);
                            }
                        }

                        // text is captured inside the output's using block, before output is
                        // disposed.
                        if (useFile) {
                            text = fileName;
                        } else {
                            text = output.ToString();
                        }
                    }

                    // For in-memory output, eX.A can rewrite text by ref before it is stored; a
                    // file path is stored unchanged.
                    if (text != null) {
                        if (!useFile) {
                            eX.A(ref text, data, writer);
                        }

                        using (var session = sessionProvider.GetSession()) {
                            session.SetString(text);
                        }
                    }

                    // Runs whenever the model passed the checks above, even if no text reached the
                    // session.
                    if (afterCopy != null) {
                        afterCopy(model);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing happens when the session has no string. The text is opened three times through
        /// eIB.OpenInputReader: once for the eX.A check, once for ReadItems, and once for the
        /// Fragment with its license and models. Any exception in these steps is caught and only
        /// written to the trace.
        /// </summary>
        public void PasteModels(ISessionProvider sessionProvider) {
            PasteContext pasteContext = new PasteContext();
            pasteContext.owner = this;
            string text;
            using (var session = sessionProvider.GetSession()) {
                text = session.GetString();
            }

            if (text != null) {
                try {
                    bool canPaste = false;
                    using (System.IO.TextReader reader = eIB.OpenInputReader(text)) {
                        // Paste goes ahead when eX.A returns its default value or when
                        // eIB.GetEngine().Bw() is true. Otherwise an error is shown if a host
                        // window exists, and nothing is read.
                        if (eX.A(reader, eIB.GetServices()) == default || eIB.GetEngine()
                            .Bw()) {
                            canPaste = true;
                        } else {
                            if (eIB != null && eIB.GetHostWindow() != null) {
                                eIB.GetHostWindow()
                                    .NotifyError(
                                        LocalizedStrings.BadXmlPaste(), false);
                            }
                        }
                    }

                    if (canPaste) {
                        // collectionTarget is null when dataSource is not a
                        // FreeSpaceSteeringModel; the same object is the import handler's project
                        // and the collection each pasted model is read into.
                        pasteContext.collectionTarget = dataSource as FreeSpaceSteeringModel;
                        pasteContext.importHandler = ModelReader.Create(pasteContext.collectionTarget);
                        ((LoadContext)pasteContext.importHandler).SetFormat(LoadContext.ExperimentFormat.DQw);
                        ((LoadContext)pasteContext.importHandler).SetProject((AddInDataSource)pasteContext.collectionTarget);
                        // A new reader is opened because the earlier pass consumed its own; each
                        // XmlReader moves to the root content before it is handed on.
                        using (System.IO.TextReader materialsReader = eIB.OpenInputReader(text)) {
                            using (var xmlReader = System.Xml.XmlReader.Create(materialsReader, XmlSettings.ReaderSettings)) {
                                xmlReader.MoveToContent();
                                pasteContext.importHandler.ReadItems(xmlReader);
                            }
                        }

                        using (System.IO.TextReader fragmentReader = eIB.OpenInputReader(text)) {
                            using (var xmlReader = System.Xml.XmlReader.Create(fragmentReader, XmlSettings.ReaderSettings)) {
                                xmlReader.MoveToContent();
                                // Reset before the Fragment is read, so ReadModel accepts nothing
                                // until ReadLicenseInfo has succeeded during this paste.
                                pasteContext.licenseVerified = false;
                                XmlHelper.A(xmlReader, "Fragment",
                                    new XmlHelper.ElementReadAction(pasteContext.ReadLicenseInfo),
                                    new XmlHelper.ElementHandler(
                                        pasteContext.ReadModel));
                            }
                        }
                    }
                } catch (System.Exception ex) {
                    System.Diagnostics.Trace.TraceError("Exception pasting into models view. Message " +
                                                        ex.Message + ", Stack trace: " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Serves as CopyToSession's afterCopy step and uses the same DeleteModelAction as
        /// DeleteSelected, so the removal can be undone.
        /// </summary>
        private void DeleteModel(ExperimentRunner model) {
            aD().GetProjectContext().HUX.Execute(
                new ModelListView.DeleteModelAction(aD(), model));
        }

        /// <summary>
        /// Public and readonly; it is the ItemDescriptorBindingList that ListViewItemsCore also
        /// returns.
        /// </summary>
        public readonly System.ComponentModel.BindingList<IItemDescriptor> Items;

        private AddInDataSource dataSource;

        /// <summary>
        /// Undoable removal of a model together with every model for which IsChildOf that model
        /// holds; it also clears NextRun links that point at it. The RemovedModel records from
        /// RemoveModelUndoably are what Undo uses to put the models back.
        /// </summary>
        internal class DeleteModelAction : IUndoableAction {
            public DeleteModelAction(ProjectController controller, ExperimentRunner model) {
                this.controller = controller;
                // Only the name is kept. Do resolves the model by name through A().n each time it
                // runs, so a redo after Undo finds whichever model carries that name at that
                // point.
                modelName = model.Name;
            }

            public void Do() {
                var targetModel = controller.GetProjectContext().A().n(modelName);
                // Where is lazy: the dependents are fixed only when ToArray runs below, before any
                // removal changes DXe.
                var dependents =
                    System.Linq.Enumerable.Where(
                        controller.GetProjectContext().A().DXe,
                        (ExperimentRunner candidate) => candidate.IsChildOf(targetModel));
                removedDependentsData = new System.Collections.Generic.List<AddInDataSource.RemovedModel>();
                // Dependents are removed in reverse list order, and all of them before the target
                // model itself.
                foreach (var dependent in System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Reverse(dependents))) {
                    removedDependentsData.Add(controller.GetProjectContext().A().RemoveModelUndoably(dependent));
                }

                // The position is taken after the dependents are gone but before the target is
                // removed, so after removal the same index points at the model that followed it.
                int index = SequenceHelper.A(
                    controller.GetProjectContext().A().DXe,
                    (ExperimentRunner candidate) =>
                        NameComparer.a(candidate.Name, modelName));
                removedModelData = controller.GetProjectContext().A().RemoveModelUndoably(targetModel);
                // A new active run is chosen only when the deleted model was active: its parent
                // run if it has one, otherwise the model now at the old index, clamped to the last
                // one. With [A, B, C] and C deleted from index 2, count becomes 2, the index
                // clamps to 1, and B becomes active. Deleting A from index 0 makes B active at
                // index 0. With no models left, the project's models view is shown instead.
                if (controller.ActiveRun == targetModel) {
                    controller.ActiveRun = null;
                    int count = controller.GetProjectContext().A().DXe.Count;
                    if (count > 0) {
                        ExperimentRunner nextModel = null;
                        if (targetModel.HasParentRun()) {
                            nextModel = targetModel.ParentRun;
                        }

                        if (nextModel == null) {
                            if (index >= count) {
                                index = count - 1;
                            }

                            nextModel = controller.GetProjectContext().A().DXe[index];
                        }

                        controller.SetActiveRun(nextModel);
                        controller.ShowModelView(Dorvetec.DorvetecEnums.ModelViewType.Facility);
                    } else {
                        controller.ShowProjectView(Dorvetec.DorvetecEnums.ProjectViewType.Models);
                    }
                }

                // Runs after the removal, so only the remaining models are scanned; each one whose
                // NextRun pointed at the deleted model is unlinked and remembered for Undo.
                relinkedModels = new System.Collections.Generic.List<ExperimentRunner>();
                foreach (var model in controller.GetProjectContext().A().DXe) {
                    if (model.NextRun == targetModel) {
                        model.NextRun = null;
                        relinkedModels.Add(model);
                    }
                }
            }

            /// <summary>
            /// Restores the target first and then its dependents, all inside one BeginBatchUpdate
            /// scope. Relinking NextRun and setting the active run happen after that scope ends.
            /// The restored model always becomes the active run, whether or not it was active
            /// before the delete.
            /// </summary>
            public void Undo() {
                ExperimentRunner restoredModel;
                using (controller.BeginBatchUpdate()) {
                    restoredModel = ((AddInDataSource)controller.GetProjectContext().A()).UndoModelRemoval(removedModelData);
                    using (var enumerator = SequenceHelper.A(removedDependentsData).A()) {
                        while (enumerator.MoveNext()) {
                            AddInDataSource.RemovedModel dependentData = enumerator.Current;
                            ((AddInDataSource)controller.GetProjectContext().A()).UndoModelRemoval(dependentData);
                        }
                    }
                }

                // Links go to the instance UndoModelRemoval returned; Do kept the removed model
                // only in a local variable.
                foreach (var model in relinkedModels) {
                    model.NextRun = restoredModel;
                }

                controller.SetActiveRun(restoredModel);
            }

            public override string ToString() {
                return string.Format(LocalizedStrings.RemoveModel(), modelName);
            }

            private ProjectController controller;

            private string modelName;

            private System.Collections.Generic.List<AddInDataSource.RemovedModel> removedDependentsData;

            private AddInDataSource.RemovedModel removedModelData;

            private System.Collections.Generic.List<ExperimentRunner> relinkedModels;
        }

        /// <summary>
        /// Reverses an addition that has already happened, since the model is already in dataSource
        /// when the action is recorded. Undo removes the model and keeps the RemovedModel data; Do
        /// restores that data and clears it, so Do depends on an earlier Undo.
        /// </summary>
        internal class AddModelAction : IUndoableAction {
            public AddModelAction(ProjectController controller, AddInDataSource dataSource, ExperimentRunner model, string description, bool batchUpdate) {
                this.controller = controller;
                this.dataSource = dataSource;
                this.model = model;
                this.description = description;
                this.batchUpdate = batchUpdate;
            }

            public void Do() {
                // batchUpdate wraps the restore in controller.BeginBatchUpdate(); the paste path
                // creates this action with false.
                if (batchUpdate) {
                    using (controller.BeginBatchUpdate()) {
                        dataSource.UndoModelRemoval(modelData);
                    }
                } else {
                    dataSource.UndoModelRemoval(modelData);
                }

                // Cleared after use; the next Undo stores fresh removal data before Do can run
                // again.
                modelData = null;
            }

            public void Undo() {
                modelData = dataSource.RemoveModelUndoably(model);
            }

            public override System.String ToString() {
                return description;
            }

            private ProjectController controller;

            private AddInDataSource dataSource;

            private ExperimentRunner model;

            private AddInDataSource.RemovedModel modelData;

            private System.String description;

            private System.Boolean batchUpdate;
        }

        [System.Serializable]
        private sealed class ProtectedViewsHolder {
            public static UndoManager.ValueSetter<System.String, ExperimentRunner> setterDelegate;

            public static readonly ModelListView.ProtectedViewsHolder Instance = new ModelListView.ProtectedViewsHolder();

            public ProtectedViewsHolder() {
            }

            internal void SetProtectedView(ExperimentRunner model, System.String views) {
                model.GetFacilityModel().SetProtectedViews(views);
            }
        }

        /// <summary>
        /// State for a single paste, shared by the two callbacks given to XmlHelper.A;
        /// ReadLicenseInfo must set licenseVerified before ReadModel will build any model.
        /// </summary>
        private sealed class PasteContext {
            public PasteContext() {
            }

            /// <summary>
            /// A missing or empty LicenseInfo attribute leaves licenseVerified false without any
            /// message, so that paste adds no models. A value for which GetExportSettings().A
            /// returns false reports BadXmlPaste.
            /// </summary>
            internal void ReadLicenseInfo(System.Xml.XmlReader reader) {
                string licenseInfo = reader.GetAttribute("LicenseInfo");
                if (!System.String.IsNullOrEmpty(licenseInfo)) {
                    string result = null;
                    if (!owner.GetExportSettings().A(licenseInfo, ref result)) {
                        owner.eIB?.GetHostWindow()
                            ?.NotifyError(LocalizedStrings.BadXmlPaste(), false);
                        return;
                    }

                    licenseVerified = true;
                }
            }

            /// <summary>
            /// Returns true when a model was read and recorded, or when importHandler.c returns
            /// true for the element; otherwise it returns false, and it always returns false while
            /// licenseVerified is false. Each model is recorded as an AddModelAction, and a model
            /// whose facility model reports IsSavedInFutureVersion also triggers an information
            /// notice.
            /// </summary>
            internal bool ReadModel(System.Xml.XmlReader reader) {
                if (licenseVerified) {
                    ExperimentRunner model = ExperimentRunner.A(reader, importHandler, (AddInDataSource)collectionTarget, (ExperimentRunner)null, ExperimentRunner.icq.FnR,
                        null, null, owner.aD().GetServices());
                    if (model != null) {
                        owner.aD().GetProjectContext().HUX.Record(
                            new ModelListView.AddModelAction(owner.eIB,
                                (AddInDataSource)collectionTarget, model, "Paste model", false),
                            null, null);
                        if (model.GetFacilityModel().IsSavedInFutureVersion()) {
                            owner.eIB?.GetHostWindow()?.NotifyInformation(LocalizedStrings.jl(), false);
                        }

                        return true;
                    }

                    if (importHandler.c(reader)) {
                        return true;
                    }
                }

                return false;
            }

            public ModelListView owner;

            public ModelReader importHandler;

            public FreeSpaceSteeringModel collectionTarget;

            public System.Boolean licenseVerified;
        }
    }

    /// <summary>
    /// Mirrors the data source in a BindingList. Handlers are attached before the existing items
    /// are copied in by index, and later additions are inserted at the index their event reports,
    /// so positions follow the source.
    /// </summary>
    internal class ItemDescriptorBindingList : System.ComponentModel.BindingList<IItemDescriptor> {
        public ItemDescriptorBindingList(AddInDataSource source) {
            dataSource = source;
            dataSource.A(
                new System.EventHandler<ItemEventArgs>(this
                    .OnItemAdded));
            dataSource.A(
                new System.Action<ExperimentRunner, System.String>(
                    this.OnItemRenamed));
            dataSource.A(new System.Action<ExperimentRunner>(this.OnItemRemoved));
            for (int index = 0; index < dataSource.Bh(); index++) {
                Add((IItemDescriptor)dataSource.c(index));
            }
        }

        private void OnItemAdded(System.Object sender, ItemEventArgs args) {
            Insert(args.Index(), (IItemDescriptor)args.Item());
        }

        /// <summary>
        /// No item moves; raising ItemChanged at the model's index lets bound views show the new
        /// name. A model that is not in the list is ignored.
        /// </summary>
        private void OnItemRenamed(ExperimentRunner model, System.String oldName) {
            if (IndexOf(model) != -1) {
                OnListChanged(new System.ComponentModel.ListChangedEventArgs(
                    System.ComponentModel.ListChangedType.ItemChanged,
                    IndexOf(
                        model)));
            }
        }

        /// <summary>
        /// Collection Remove returns false for an absent item instead of throwing, so a model that
        /// is not in the list is ignored.
        /// </summary>
        private void OnItemRemoved(ExperimentRunner model) {
            Remove(model);
        }

        private AddInDataSource dataSource;
    }
}
