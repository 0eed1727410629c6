/*
 * Groups undoable edits that hold a before value and an after value and write one or the other on
 * Do and Undo. They replace an instance through a model's removal record and set a dashboard's
 * selected data source names. They also set the runner's compare-to model, its currency
 * conversions or one of its status unit strings, rename an instance through its restorable name
 * property, and create a model subclass. The nine status unit commands share one shape and differ
 * only in which settings getter and setter they call. Each of them resets the statistics
 * summaries' bindings when an experiment is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Commands;
using Editing;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using AddInDataSource = AddInRegistry.AddInDataSource;
using AgentStatistics;
using AutoCompleteProviders;
using PropertyGrid;
using AddInContexts;
using App.Facility;
using App.Experimentation;
using App.Drawing;
using App.Support2;

namespace App.EditHelpers;

/// <summary>Undo behavior for replacing an object instance.</summary>
internal class ReplaceObjectCommand : IUndoableAction, IDisposable
{
    private readonly ProjectController ownerControl;
    private readonly FacilityModel model;
    private readonly AttachedObjectType instance;
    private readonly FacilityModel selectedInstance;
    private FacilityModel.RemovalRecord _objs_Moved;

    /// <summary>
    /// objs_Moved is a record from an earlier model change. The command starts out holding it, and
    /// the first Do applies it.
    /// </summary>
    public ReplaceObjectCommand(ProjectController ownerControl, FacilityModel model, FacilityModel.RemovalRecord objs_Moved, AttachedObjectType instance, FacilityModel currentInstance)
    {
        this.ownerControl = ownerControl;
        this.model = model;
        this._objs_Moved = objs_Moved;
        this.instance = instance;
        this.selectedInstance = currentInstance;
    }

    public void Do()
    {
        // Updates on the owner stay suspended until the using block disposes the scope, including
        // when RestoreState throws.
        using (ownerControl.SuspendUpdates())
        {
            // RestoreState applies the held record and returns a new record, which replaces the
            // held one. Do and Undo therefore perform the same swap, each time applying whatever
            // the previous call returned.
            _objs_Moved = model.RestoreState(_objs_Moved).Record;
        }
    }

    public void Undo()
    {
        using (ownerControl.SuspendUpdates())
        {
            _objs_Moved = model.RestoreState(_objs_Moved).Record;
        }
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionReplaceInstance(), instance.InstanceName, selectedInstance.Name);
    }

    public void Dispose()
    {
        // Dispose calls DoneWithObjects on whichever record is held at that moment. A null record
        // is skipped.
        _objs_Moved?.DoneWithObjects();
    }
}

/// <summary>Undo behavior for changing the additional data sources of a dashboard.</summary>
internal class SetTagsCommand : IUndoableAction
{
    private readonly DashboardDataStore store;
    private readonly string[] newValues;
    private readonly string[] originalValues;

    public SetTagsCommand(DashboardDataStore store, IEnumerable<string> newValues, IEnumerable<string> originalValues)
    {
        this.store = store;
        // Both sequences are copied into arrays at construction, so later changes to the caller's
        // collections do not affect Do or Undo.
        this.newValues = newValues.ToArray();
        this.originalValues = originalValues.ToArray();
    }

    private DashboardDataStore Store => store;

    private string[] NewValues => newValues;

    private string[] OriginalValues => originalValues;

    public void Do()
    {
        // The selected names are replaced completely: the list is cleared, then refilled in the
        // given order, with any duplicates kept.
        Store.GetSelectedDataSourceNames().Clear();
        foreach (string name in NewValues)
        {
            Store.GetSelectedDataSourceNames().Add(name);
        }
    }

    public void Undo()
    {
        Store.GetSelectedDataSourceNames().Clear();
        foreach (string name in OriginalValues)
        {
            Store.GetSelectedDataSourceNames().Add(name);
        }
    }

    public override string ToString()
    {
        return LocalizedStrings.ActionSetAdditionalDashboardDatasources();
    }
}

/// <summary>Undo behavior for changing the model to compare to.</summary>
internal class ChangeCompareToModelCommand : IUndoableAction
{
    private ExperimentRunner instance;
    private ExperimentRunner origModel;
    private ExperimentRunner newModel;

    public ChangeCompareToModelCommand(ExperimentRunner instance, ExperimentRunner newModel)
    {
        this.instance = instance;
        // The original is read from NextRun at construction and may be null. The description shows
        // a null model as no value.
        origModel = instance.NextRun;
        this.newModel = newModel;
    }

    public void Do()
    {
        instance.NextRun = newModel;
    }

    public void Undo()
    {
        instance.NextRun = origModel;
    }

    public override string ToString()
    {
        return $"Change CompareTo model from {origModel?.Name ?? "no value"} to {newModel?.Name ?? "no value"}";
    }
}

/// <summary>Undo behavior for changing the currency exchange rates.</summary>
internal class ChangeConversionsCommand : IUndoableAction
{
    private ExperimentRunner instance;
    private ProjectContext context;
    private List<ICurrencyConversion> newConversions;
    private List<ICurrencyConversion> originalConversions;

    public ChangeConversionsCommand(ExperimentRunner instance, ProjectContext context, List<ICurrencyConversion> newConversions)
    {
        this.instance = instance;
        this.context = context;
        // The original list is copied so that clearing context.Conversions in Do does not empty
        // the saved list. newConversions is kept by reference.
        originalConversions = new List<ICurrencyConversion>(context.Conversions);
        this.newConversions = newConversions;
    }

    private void ApplyConversions(List<ICurrencyConversion> conversions)
    {
        context.Conversions.Clear();
        context.Conversions.AddRange(conversions);
        // Listeners are notified only after the list has been fully replaced.
        instance.RaiseConversionsChanged();
    }

    public void Do()
    {
        ApplyConversions(newConversions);
    }

    public void Undo()
    {
        ApplyConversions(originalConversions);
    }

    public override string ToString()
    {
        return LocalizedStrings.ActionSetCurrencyExchangeRates();
    }
}

/// <summary>Undo behavior for renaming an object instance through its restorable name property.</summary>
internal class SetRestorablePropertyCommand : IUndoableAction
{
    private readonly AttachedObjectType _instance;
    private readonly IRestorableProperty _sp;
    private readonly string newValue;
    private readonly string instanceName;
    private object preservedData;

    public SetRestorablePropertyCommand(AttachedObjectType instance, string newValue)
    {
        _instance = instance;
        this.newValue = newValue;
        instanceName = _instance.InstanceName;

        var propsList = new GridItemList();
        // The name property is found by listing the instance's grid items and taking the first
        // whose Kind equals the name resource string. If none matches, or its value source is not
        // an IRestorableProperty, Do and Undo do nothing.
        _instance.GetGridPropertyItemList(propsList, _instance.GridContext);
        var nameItem = propsList.FirstOrDefault(item => item.Kind == ResourceStrings.NameProperty());

        _sp = nameItem?.GetValueSource() as IRestorableProperty;
    }

    public void Do()
    {
        // SetRestorableProperty receives the data returned by the previous call and returns new
        // data for the next one. The first Do passes null.
        preservedData = _sp?.SetRestorableProperty(newValue, preservedData);
    }

    public void Undo()
    {
        // Undo writes back the instance name captured at construction.
        preservedData = _sp?.SetRestorableProperty(instanceName, preservedData);
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionSetIntelligentObjectInstanceNameAction(), instanceName ?? string.Empty, newValue ?? string.Empty);
    }
}

/// <summary>Undo behavior for changing the status area flow rate units.</summary>
internal class SetCaptionCommand : IUndoableAction
{
    private ExperimentRunner instance;
    private Experiment2 iArea;
    private string value_New;
    private string value_Orig;

    internal SetCaptionCommand(ExperimentRunner instance, Experiment2 iArea, string newValue)
    {
        this.instance = instance;
        this.iArea = iArea;
        value_New = newValue;
        // The original value is read at construction, so the command must be built before the
        // setting is changed.
        value_Orig = instance.GetSettings().GetStatusAreaFlowRateUnits();
    }

    public void Do()
    {
        instance.GetSettings().SetStatusAreaFlowRateUnits(value_New);
        // The summaries' bindings are reset after each change, in both Do and Undo. The reset is
        // skipped when no experiment was given.
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public void Undo()
    {
        instance.GetSettings().SetStatusAreaFlowRateUnits(value_Orig);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public override string ToString()
    {
        // Argument 0 is the old units string and argument 1 the new one.
        return string.Format(LocalizedStrings.ActionSetStatusAreaFlowRateUnits(), value_Orig, value_New);
    }
}

/// <summary>Undo behavior for changing the status area units.</summary>
internal class SetDescriptionCommand : IUndoableAction
{
    private ExperimentRunner instance;
    private Experiment2 iArea;
    private string value_New;
    private string value_Orig;

    internal SetDescriptionCommand(ExperimentRunner instance, Experiment2 iArea, string newValue)
    {
        this.instance = instance;
        this.iArea = iArea;
        value_New = newValue;
        // Same capture as the flow rate units command, applied here to the area units.
        value_Orig = instance.GetSettings().GetStatusAreaUnits();
    }

    public void Do()
    {
        instance.GetSettings().SetStatusAreaUnits(value_New);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public void Undo()
    {
        instance.GetSettings().SetStatusAreaUnits(value_Orig);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionSetStatusAreaUnits(), value_Orig, value_New);
    }
}

/// <summary>Undo behavior for changing the status length units.</summary>
internal class SetFormatCommand : IUndoableAction
{
    private ExperimentRunner instance;
    private Experiment2 iArea;
    private string value_New;
    private string value_Orig;

    internal SetFormatCommand(ExperimentRunner instance, Experiment2 iArea, string newValue)
    {
        this.instance = instance;
        this.iArea = iArea;
        value_New = newValue;
        // Same capture as the flow rate units command, applied here to the length units.
        value_Orig = instance.GetSettings().GetStatusLengthUnits();
    }

    public void Do()
    {
        instance.GetSettings().SetStatusLengthUnits(value_New);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public void Undo()
    {
        instance.GetSettings().SetStatusLengthUnits(value_Orig);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionSetStatusLengthUnits(), value_Orig, value_New);
    }
}

/// <summary>Undo behavior for changing the status mass flow rate units.</summary>
internal class SetUnitCommand : IUndoableAction
{
    private ExperimentRunner instance;
    private Experiment2 iArea;
    private string value_New;
    private string value_Orig;

    internal SetUnitCommand(ExperimentRunner instance, Experiment2 iArea, string newValue)
    {
        this.instance = instance;
        this.iArea = iArea;
        value_New = newValue;
        // Same capture as the flow rate units command, applied here to the mass flow rate units.
        value_Orig = instance.GetSettings().GetStatusMassFlowRateUnits();
    }

    public void Do()
    {
        instance.GetSettings().SetStatusMassFlowRateUnits(value_New);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public void Undo()
    {
        instance.GetSettings().SetStatusMassFlowRateUnits(value_Orig);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionSetStatusMassFlowRateUnits(), value_Orig, value_New);
    }
}

/// <summary>Undo behavior for changing the status mass units.</summary>
internal class SetFilterCommand : IUndoableAction
{
    private ExperimentRunner instance;
    private Experiment2 iArea;
    private string value_New;
    private string value_Orig;

    internal SetFilterCommand(ExperimentRunner instance, Experiment2 iArea, string newValue)
    {
        this.instance = instance;
        this.iArea = iArea;
        value_New = newValue;
        // Same capture as the flow rate units command, applied here to the mass units.
        value_Orig = instance.GetSettings().GetStatusMassUnits();
    }

    public void Do()
    {
        instance.GetSettings().SetStatusMassUnits(value_New);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public void Undo()
    {
        instance.GetSettings().SetStatusMassUnits(value_Orig);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionSetStatusMassUnits(), value_Orig, value_New);
    }
}

/// <summary>Undo behavior for changing the status rate units.</summary>
internal class SetLabelCommand : IUndoableAction
{
    private ExperimentRunner instance;
    private Experiment2 iArea;
    private string value_New;
    private string value_Orig;

    internal SetLabelCommand(ExperimentRunner instance, Experiment2 iArea, string newValue)
    {
        this.instance = instance;
        this.iArea = iArea;
        value_New = newValue;
        // Same capture as the flow rate units command, applied here to the rate units.
        value_Orig = instance.GetSettings().GetStatusRateUnits();
    }

    public void Do()
    {
        instance.GetSettings().SetStatusRateUnits(value_New);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public void Undo()
    {
        instance.GetSettings().SetStatusRateUnits(value_Orig);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionSetStatusRateUnits(), value_Orig, value_New);
    }
}

/// <summary>Undo behavior for changing the status time units.</summary>
internal class SetPrefixCommand : IUndoableAction
{
    private ExperimentRunner instance;
    private Experiment2 iArea;
    private string value_New;
    private string value_Orig;

    internal SetPrefixCommand(ExperimentRunner instance, Experiment2 iArea, string newValue)
    {
        this.instance = instance;
        this.iArea = iArea;
        value_New = newValue;
        // Same capture as the flow rate units command, applied here to the time units.
        value_Orig = instance.GetSettings().GetStatusTimeUnits();
    }

    public void Do()
    {
        instance.GetSettings().SetStatusTimeUnits(value_New);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public void Undo()
    {
        instance.GetSettings().SetStatusTimeUnits(value_Orig);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionSetStatusTimeUnits(), value_Orig, value_New);
    }
}

/// <summary>Undo behavior for changing the status volume flow rate units.</summary>
internal class SetSuffixCommand : IUndoableAction
{
    private ExperimentRunner instance;
    private Experiment2 iArea;
    private string value_New;
    private string value_Orig;

    internal SetSuffixCommand(ExperimentRunner instance, Experiment2 iArea, string newValue)
    {
        this.instance = instance;
        this.iArea = iArea;
        value_New = newValue;
        // Same capture as the flow rate units command, applied here to the volume flow rate units.
        value_Orig = instance.GetSettings().GetStatusVolumeFlowRateUnits();
    }

    public void Do()
    {
        instance.GetSettings().SetStatusVolumeFlowRateUnits(value_New);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public void Undo()
    {
        instance.GetSettings().SetStatusVolumeFlowRateUnits(value_Orig);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionSetStatusVolumeFlowRateUnits(), value_Orig, value_New);
    }
}

/// <summary>Undo behavior for changing the status volume units.</summary>
internal class SetToolTipCommand : IUndoableAction
{
    private ExperimentRunner instance;
    private Experiment2 iArea;
    private string value_New;
    private string value_Orig;

    internal SetToolTipCommand(ExperimentRunner instance, Experiment2 iArea, string newValue)
    {
        this.instance = instance;
        this.iArea = iArea;
        value_New = newValue;
        // Same capture as the flow rate units command, applied here to the volume units.
        value_Orig = instance.GetSettings().GetStatusVolumeUnits();
    }

    public void Do()
    {
        instance.GetSettings().SetStatusVolumeUnits(value_New);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public void Undo()
    {
        instance.GetSettings().SetStatusVolumeUnits(value_Orig);
        if (iArea != null)
        {
            iArea.StatisticsSummaries().ResetBindings();
        }
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionSetStatusVolumeUnits(), value_Orig, value_New);
    }
}

/// <summary>Undo behavior for creating a subclass of a model.</summary>
internal class AddObjectCommand : IUndoableAction
{
    private FreeSpaceSteeringModel project;
    private FacilityModel _modelInfo;
    private ExperimentRunner subclass;
    private AddInDataSource.ModelRemoval removal;

    public AddObjectCommand(FreeSpaceSteeringModel project, FacilityModel modelInfo)
    {
        this.project = project;
        _modelInfo = modelInfo;
    }

    public void Do()
    {
        // removal is null until the first Undo. So the first Do creates the subclass, and every
        // redo restores it from the record Undo saved instead of creating a second one. project
        // must be an AddInDataSource at run time, or the cast throws.
        if (removal == null)
        {
            subclass = ((AddInDataSource)project).CreateSubclass(_modelInfo, null, null, AddInDataSource.SubclassMode.Default);
        }
        else
        {
            subclass = ((AddInDataSource)project).RestoreModel(removal);
        }
    }

    public void Undo()
    {
        // The record returned here is what the next Do restores from.
        removal = project.RemoveModel(subclass);
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionSubclassModel(), _modelInfo.Name);
    }
}
