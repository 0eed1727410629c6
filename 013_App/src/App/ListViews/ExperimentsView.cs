/*
 * Lists every runner's experiments as one list and moves single experiments through a session
 * clipboard as XML text. Copy and cut write the selected experiment and its references into a
 * Fragment element, and a cut then detaches the experiment through the undo stack. Paste reads the
 * text in two passes. It asks the user for a target runner and renames the experiment on a name
 * clash, then adds it through the undo stack.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using App.Commands;
using App.Diagnostics;
using App.EditHelpers;
using App.Edits;
using App.Experimentation;
using App.Memory;
using Commands;
using Displays;
using Editing;
using Parsing;
using Dorvetec;
using App.Support2;

namespace App.ListViews;

/// <summary>
/// Tree for experiment view.
/// </summary>
internal class ExperimentsView : ListViewBase<IItemDescriptor>
{
    public readonly CompositeBindingList<Experiment2> Experiments;
    protected override IBindingList ListViewItemsCore => this.Experiments;

    public ExperimentsView(ProjectController services, AddInDataSource datum)
        : base(services)
    {
        // Each runner gives one binding list; the composite joins them into the single list that
        // ListViewItemsCore hands to the base view.
        IBindingList[] collections = datum.Runners.ConvertAll<BindingList<Experiment2>>(x => x.GetExperiments()).ToArray();
        this.Experiments = new CompositeBindingList<Experiment2>(collections);
        // These handlers keep the composite in step: a removed runner's experiment list is dropped
        // and an added runner's list is appended.
        datum.AddRunnerRemoved(OnItemsChanged);
        datum.AddRunnerAdded(OnExperimentCollectionAdded);
    }

    public override string Description => LocalizedStrings.ExperimentsView_Description();

    protected override string XmlViewStateElementName => "Experiments";

    /// <summary>
    /// Returns whether an item is selected.
    /// </summary>
    public bool HasSelection() => this.GetSelectedItem() != null;

    /// <summary>
    /// Cuts selected experiment list item to the clipboard.
    /// </summary>
    public void CutSelection(ISessionProvider session) => this.CopyOrCut(session, DeleteExperimentInListCommand);

    /// <summary>
    /// Copies selected experiment list item to the clipboard.
    /// </summary>
    public void CopySelection(ISessionProvider session) => this.CopyOrCut(session, null);

    /// <summary>
    /// A null deleteCommand means copy and a non-null one means cut. Nothing happens unless the
    /// selected item holds an Experiment2.
    /// </summary>
    private void CopyOrCut(ISessionProvider session, Action<Experiment2>? deleteCommand)
    {
        if (this.GetSelectedItem()?.Item is Experiment2 experiment)
        {
            var fragment = new ModelWriter(XmlWriteContext.XmlWriteModes.Clipboard);
            using (var sw = new StringWriter())
            {
                using (var xw = XmlWriter.Create(sw, XmlSettings.FragmentWriterSettings))
                {
                    xw.WriteStartElement("Fragment");
                    experiment.WriteExperiment(xw, fragment, null);
                    // References are written after the experiment inside the same Fragment
                    // element, so paste can read them before loading the experiment.
                    fragment.WriteReferences(xw);
                    xw.WriteEndElement();
                }

                // The inner using has already disposed the XmlWriter, so the StringWriter now
                // holds the finished fragment.
                using (var stream = session.GetSession())
                {
                    stream.SetString(sw.ToString());
                }
            }

            // For a cut, deletion runs only after the text is stored, so the clipboard keeps the
            // experiment's data.
            if (deleteCommand != null)
            {
                deleteCommand(experiment);
            }
        }
    }

    /// <summary>
    /// Pastes an experiment list item into the list.
    /// </summary>
    public void PasteFromSession(ISessionProvider session)
    {
        string? xml;
        using (var stream = session.GetSession())
        {
            xml = stream.GetString();
        }

        // When the session returns no string, nothing is pasted.
        if (xml != null)
        {
            try
            {
                // The first pass only reads the references into the load context, so the second
                // pass can resolve them when it loads the experiment.
                var context = new LoadContext(GetController().GetDefault(), LoadContext.ExperimentFormat.Clipboard);
                using (var stringReader = new StringReader(xml))
                {
                    using (var reader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings))
                    {
                        context.ReadReferences(reader);
                    }
                }

                using (var stringReader = new StringReader(xml))
                {
                    XmlReader fragmentReader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings);
                    try
                    {
                        fragmentReader.MoveToContent();
                        // The callback returns true only after an experiment has been added, and
                        // false for other elements or when the paste stops.
                        XmlHelper.ReadElements(fragmentReader, "Fragment", null, element =>
                        {
                            // Check whether the fragment contains an experiment element.
                            if (element.Name != "Experiment")
                            {
                                return false;
                            }

                            var pt = this.GetController().GetHostWindow();

                            // Have the user choose a model from the list.
                            var selection = pt?.PromptForSelection(LocalizedStrings.ExperimentPasteSelectModelTitle(),
                                LocalizedStrings.ExperimentPasteSelectModelPrompt(), this.GetController().GetProjectContext().GetProject().Runners.Select(n => n.Name).ToArray())?.ToString();
                            ExperimentRunner? experimentCollection = null;
                            // With no host window, a dismissed prompt or a name that matches no
                            // runner, the paste stops and nothing is added.
                            if (selection is null || !this.GetController().GetProjectContext().GetProject().TryGetRunner(selection, out experimentCollection))
                            {
                                return false;
                            }

                            // Read the experiment.
                            var experiment = Experiment2.LoadExperiment(fragmentReader, context, experimentCollection, null);
                            if (experiment == null)
                            {
                                return false; // canceled
                            }

                            // Give the experiment a unique name.
                            if (experimentCollection.GetExperiments().Any(e => e != experiment && e.Name == experiment.Name))
                            {
                                experiment.Name = NameValidator.MakeUniqueName(experiment.Name, name =>
                                    experimentCollection.GetExperiments().Any(e => e != experiment && e.Name == name));
                            }

                            // Apply an Undo command that adds the item to the list.
                            this.GetController().GetProjectContext().UndoStack.Execute(new SetReferenceCommand(this.GetController().GetProjectContext().GetProject(), experimentCollection, experiment), null, null);

                            // The experiment was added by an undo command, so the paste can be
                            // undone.
                            return true;
                        });
                    }
                    finally
                    {
                        fragmentReader?.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from reading, prompting or loading is traced here and not
                // rethrown.
                Trace.TraceError("Exception pasting into experiments view. Message " + e.Message + ", Stack trace: " + e.StackTrace);
            }
        }
    }

    private void OnItemsChanged(object? sender, ItemEventArgs e) => this.Experiments.RemoveList(e.Item().GetExperiments());

    private void OnExperimentCollectionAdded(ExperimentRunner experiments) => this.Experiments.AddList(experiments.GetExperiments());

    /// <summary>
    /// This is the delete step for a cut; the detach goes through the undo stack, so a cut can be
    /// undone.
    /// </summary>
    private void DeleteExperimentInListCommand(Experiment2 experiment) =>
        this.GetController().GetProjectContext().UndoStack.Execute(new DetachFromParentCommand(this.GetController(), experiment));
}
