/*
 * Holds undoable edits that each capture a before value and write it back on Undo. They remove a
 * scripted step from a model's list at its recorded position, rename an importer's active
 * configuration, and rename an item through its descriptor. Each Do applies the change to the live
 * object, and each Undo reapplies the value captured earlier, either in the constructor or during
 * Do.
 */
using Commands;
using Editing;
using App.Inventory;
using App.Facility;
using App.Support;
using ValueProviders;
using App.Support2;

namespace App.EditHelpers;

/// <summary>Undo behavior for removing a scripted step from a model.</summary>
internal class RemoveScriptedStepCommand : IUndoableAction
{
    private readonly FacilityModel model;

    private readonly ScriptedStep scriptedStep;
    private int stepDefinitionIndex;
    private string _stepX_CodeBeforeRemoval;

    public RemoveScriptedStepCommand(FacilityModel model, ScriptedStep scriptedStep)
    {
        this.model = model;
        this.scriptedStep = scriptedStep;
    }

    public void Do()
    {
        // The position is read at Do time rather than at construction, so each redo records where
        // the step sits at the moment it is removed.
        stepDefinitionIndex = model.GetScriptedSteps().IndexOf(scriptedStep);

        ScriptedStep removedStep = model.GetScriptedSteps()[stepDefinitionIndex];
        // The step's current script is saved so Undo can put it back. If the saved value is null,
        // Undo falls back to the step's InitialContent.
        _stepX_CodeBeforeRemoval = removedStep.EntryPointItem();

        model.GetScriptedSteps().Remove(scriptedStep);
    }

    public void Undo()
    {
        // Inserting at the saved index puts the step back in its old place among the others.
        model.GetScriptedSteps().Insert(stepDefinitionIndex, scriptedStep);
        scriptedStep.SetScript(_stepX_CodeBeforeRemoval ?? scriptedStep.InitialContent);
    }

    public override string ToString()
    {
        // Unlike the other descriptions here, this text is not localized and carries bold markup
        // around the step name.
        return $"Remove scripted step <b>{scriptedStep.Name}</b> from {model.Name}.";
    }
}

/// <summary>Undo behavior for renaming the active configuration of an importer.</summary>
internal class ChangePropertyCommand : IUndoableAction
{
    private readonly ImporterBase importer;
    private readonly FacilityModel model;
    private readonly Configuration2 configuration;
    private readonly string newName;
    private readonly string originalName;

    private ImporterBase Importer => importer;

    private FacilityModel Model => model;

    private string NewName => newName;

    private string OriginalName => originalName;

    public ChangePropertyCommand(ImporterBase importer, FacilityModel model, string newName)
    {
        this.importer = importer;
        this.model = model;
        // The configuration and its original name are fixed when the command is built. If there is
        // no active configuration, Do and Undo do nothing, and string.Format shows the null
        // original name as empty text.
        configuration = Importer.GetActiveConfiguration();
        originalName = configuration?.GetName();
        this.newName = newName;
    }

    public void Do()
    {
        if (configuration != null)
        {
            Importer.RenameConfiguration(configuration, NewName);
        }
    }

    public void Undo()
    {
        if (configuration != null)
        {
            Importer.RenameConfiguration(configuration, OriginalName);
        }
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.RenameGridDataAddInActiveConfigurationAction(), OriginalName, NewName);
    }
}

/// <summary>Undo behavior for renaming an item.</summary>
internal class RenameItemCommand : IUndoableAction
{
    private ProjectController _ownerControl;
    private Dorvetec.IItemDescriptor instance;
    private string _newName;
    private string _origName;

    public RenameItemCommand(ProjectController ownerControl, Dorvetec.IItemDescriptor item, string newName)
    {
        _ownerControl = ownerControl;
        instance = item;
        _newName = newName;
        // The name before the change is read at construction, so the command must be built before
        // the item is renamed.
        _origName = item.Name;
    }

    public void Do()
    {
        instance.Rename(_newName);
    }

    public void Undo()
    {
        instance.Rename(_origName);
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.RenameItem(), _origName, _newName);
    }
}
