/*
 * Binds one use of a scripted step to its ScriptedStep definition. It runs the step through the
 * definition, reports a type name built from the owning facility and the step name, and resolves
 * such names back to definitions. It listens to the definition's PropertyChanged, so a rename
 * reaches ScriptSyncService, which notifies the process of each instance. The subscription moves
 * with SetDefinition and is dropped in DestroyInstance.
 */
using System;
using App.Inventory;
using App.Tables;
using App.Tokens;
using App.Facility;
using Targets;
using GalteZa;
using System.Diagnostics.CodeAnalysis;

namespace AgentModel;

class ScriptedStepBinding : ScriptedStepBase
{
    private void OnDefinitionPropertyChanged(object o, System.ComponentModel.PropertyChangedEventArgs eventArgs)
    {
        // Only renames matter here, because the name is part of TypeName.
        if (eventArgs.PropertyName == "Name")
        {
            ScriptSyncService.RefreshStep((Step2)definition);
        }
    }

    public ScriptedStepBinding(ScriptedStep definition, string stepName)
        : base(definition, stepName)
    {
        definition.PropertyChanged += this.OnDefinitionPropertyChanged;
    }

    internal void SetDefinition(ScriptedStep newDefinition)
    {
        // Assigning the same definition does nothing. Otherwise the handler and the instance entry
        // move from the old definition to the new one, and the property group is rebuilt from the
        // new definition's property definitions.
        if (definition != newDefinition)
        {
            ((ScriptedStep)definition).PropertyChanged -= this.OnDefinitionPropertyChanged;
            definition.GetInstances().Remove(this);
            definition = newDefinition;
            newDefinition.GetInstances().Add(this);
            propertyGroup.Rebuild(newDefinition.GetPropertyDefinitions(), false);
            newDefinition.PropertyChanged += this.OnDefinitionPropertyChanged;
        }
    }

    protected override ExitType DoExecute(TokenRunSpace token, StepRunner runner) 
        => ((ScriptedStep)definition).RunStep(token, runner, this);

    public override void DestroyInstance()
    {
        ((ScriptedStep)definition).PropertyChanged -= this.OnDefinitionPropertyChanged;
        // Unsubscribing first stops a destroyed instance from reacting to later renames.
        base.DestroyInstance();
    }

    /// <summary>
    /// A step "Mix" of facility "Plant" gives "SCRIPTEDSTEP:Plant.Mix".
    /// </summary>
    protected override string TypeName => TypePrefix + ((ScriptedStep)definition).ParentObjDef.Name + "." + ((ScriptedStep)definition).Name;

    const string TypePrefix = "SCRIPTEDSTEP:";

    internal static bool TryResolve(string definitionName, FacilityModel facility, [NotNullWhen(true)] out ScriptedStep scriptedStepDefinition)
    {
        scriptedStepDefinition = null;
        // A name without the prefix, or no facility to search, resolves to nothing.
        if (!definitionName.StartsWith(TypePrefix)) return false;
        if (facility is null) return false;
        var entityName = definitionName[TypePrefix.Length..];
        var pieces = entityName.Split('.');
        // A bare name such as "SCRIPTEDSTEP:Mix" is looked up only in the given facility.
        if (pieces.Length == 1)
        {
            scriptedStepDefinition = FindStep(pieces[0], facility);
            return scriptedStepDefinition != null;
        }
        // More than one dot counts as malformed and throws instead of returning false.
        if (pieces.Length != 2)
        {
            throw new InvalidOperationException($"Could not resolve scripted step name '{entityName}'");
        }

        var objName = pieces[0];
        var stepName = pieces[1];

        // For "Plant.Mix" the search walks up through ParentFacility from the given facility until
        // one is named "Plant"; if none is, the method returns false.
        var owner = facility;
        while (owner is not null && owner.Name != objName) owner = owner.ParentFacility;
        if (owner is null) return false;

        scriptedStepDefinition = FindStep(stepName, owner);
        return scriptedStepDefinition is not null;
    }

    static ScriptedStep FindStep(string stepName, FacilityModel owner)
    {
        // The first step whose name equals stepName exactly is returned.
        foreach (var scriptStepDefinition in owner.GetScriptedSteps()) if (scriptStepDefinition.Name == stepName) return scriptStepDefinition;
        return null;
    }
}

/// <summary>
/// Keeps the processes that use a scripted step in step with its definition.
/// </summary>
static class ScriptSyncService
{
    /// <summary>
    /// Tells each process holding an instance of the step that the step's type changed (a rename
    /// changes the type name its instances show and are saved under).
    /// </summary>
    internal static void RefreshStep(Step2 step)
    {
        // Instances that are not StepBase, or that have no Process, are skipped.
        foreach (var instance in step.GetInstances())
            (instance as StepBase)?.Process?.OnStepTypeChanged(step);
    }
}
