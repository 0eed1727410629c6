/*
 * Collects undoable edits that snapshot state when constructed and switch between the snapshot and
 * the new state on Do and Undo. These include reordering processes by swapping two entries and
 * renumbering them, and replacing or clearing a feedforward model's layers, weights, biases,
 * settings and training time. Others rewrite an external view from an instance's node offsets,
 * swap a definition's initial property values with a saved set, and swap a neural network model's
 * proto. The view and property-default commands do their real work only on the first Do and replay
 * a stored result afterward, so Do must run before Undo.
 */
using System;
using System.Collections.Generic;
using App.Caching;
using App.Collections;
using App.Elements;
using App.Experimentation;
using App.Facility;
using App.FunctionBases;
using App.Memory;
using App.ResourceLocations;
using App.Tokens;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using Engine;
using App.Support2;

namespace App.EditHelpers;

/// <summary>Undo behavior for moving a process up or down in the process list.</summary>
internal class ReorderObjectsCommand : IUndoableAction
{
    private readonly StepSetPanel fv;
    private readonly ProcessElement[] _orig;
    private readonly ProcessElement[] _new;
    private readonly int indexOne;
    private readonly bool promoting;

    public ReorderObjectsCommand(StepSetPanel fv, ProcessElement[] processes, int index1, int index2)
    {
        this.fv = fv;
        _orig = processes;
        // Array.Clone makes a new array holding the same process objects. Swapping entries in _new
        // therefore leaves _orig's order intact, while both arrays still refer to the same
        // processes.
        _new = (ProcessElement[])processes.Clone();

        // Swap two positions. For example, [P0,P1,P2] with index1 2 and index2 1 gives _new
        // [P0,P2,P1].
        ProcessElement t = _new[index1];
        _new[index1] = _new[index2];
        _new[index2] = t;
        indexOne = index1;
        // A move toward a lower index counts as a move up. In the example above, index1 2 is
        // greater than index2 1, so the description uses MoveProcessUp.
        promoting = index1 > index2;
    }

    public void Do()
    {
        // Each process is given its position in the new order through SetRepeatCount. With
        // [P0,P2,P1], P2 gets 1 and P1 gets 2.
        for (int i = 0; i < _new.Length; ++i)
        {
            _new[i].SetRepeatCount(i);
        }

        // _orig[indexOne] is the process that started at index1, the one being moved, so the same
        // process is selected after both Do and Undo.
        fv.SelectObject(_orig[indexOne], null);
    }

    public void Undo()
    {
        // Undo renumbers from the untouched original array, which gives each process its old
        // position back.
        for (int i = 0; i < _orig.Length; ++i)
        {
            _orig[i].SetRepeatCount(i);
        }

        fv.SelectObject(_orig[indexOne], null);
    }

    public override string ToString()
    {
        return string.Format(promoting ? LocalizedStrings.MoveProcessUp() : LocalizedStrings.MoveProcessDown(), _orig[indexOne].Name);
    }
}

/// <summary>Undo behavior for training a neural network model.</summary>
internal class ReplaceSeriesCommand : IUndoableAction
{
    private readonly FeedforwardModel networkModel;
    private readonly int[] previousHiddenNodeCounts;
    private readonly float[][,] previousWeights;
    private readonly float[][] previousBiases;
    private readonly TrainerParameters previousSettings;
    private readonly DateTime? previousTrainedAt;
    private readonly int[] currentHiddenNodeCounts;
    private readonly float[][,] currentWeights;
    private readonly float[][] currentBiases;
    private readonly TrainerParameters currentSettings;
    private readonly DateTime? currentTrainedAt;

    public ReplaceSeriesCommand(FeedforwardModel networkModel, FeedforwardModel trainedModel)
    {
        this.networkModel = networkModel;
        // The target model's state before training is read now so Undo can restore it. A null
        // hidden-count array makes Undo clear the layers instead of rebuilding them.
        previousHiddenNodeCounts = networkModel.GetHiddenNodeCounts();
        previousWeights = networkModel.GetWeights();
        previousBiases = networkModel.GetBiases();
        previousSettings = networkModel.ToSettings();
        previousTrainedAt = networkModel.GetTrainedAt();

        // The trained values come from a separate model and are applied to networkModel on Do. The
        // recorded training time is the moment this command is created, in UTC.
        currentHiddenNodeCounts = trainedModel.GetHiddenNodeCounts();
        currentWeights = trainedModel.GetWeights();
        currentBiases = trainedModel.GetBiases();
        currentSettings = trainedModel.ToSettings();
        currentTrainedAt = DateTime.UtcNow;
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionTrainNeuralNetworkModel(), networkModel.Name);
    }

    public void Do()
    {
        // Layers are built from the hidden node counts first, and weights and biases are set on
        // them afterward.
        networkModel.BuildLayers(currentHiddenNodeCounts);
        networkModel.SetWeights(currentWeights);
        networkModel.SetBiases(currentBiases);
        // The training time is set through a cast to NeuralNetworkModel, so networkModel must be
        // that type at run time or the cast throws InvalidCastException.
        networkModel.ApplySettings(currentSettings);
        ((NeuralNetworkModel)networkModel).SetTrainedAt(currentTrainedAt);
    }

    public void Undo()
    {
        // A null count array means the model had no layers before training, so Undo clears the
        // layers rather than rebuilding them.
        if (previousHiddenNodeCounts != null)
        {
            networkModel.BuildLayers(previousHiddenNodeCounts);
            networkModel.SetWeights(previousWeights);
            networkModel.SetBiases(previousBiases);
        }
        else
        {
            networkModel.ClearLayers();
        }

        networkModel.ApplySettings(previousSettings);
        ((NeuralNetworkModel)networkModel).SetTrainedAt(previousTrainedAt);
    }
}

/// <summary>Undo behavior for removing the protection of a model.</summary>
internal class ChangeNameCommand : IUndoableAction
{
    private ExperimentRunner instance;
    private string protectionKey;

    internal ChangeNameCommand(ExperimentRunner instance, string protectionKey)
    {
        this.instance = instance;
        this.protectionKey = protectionKey;
    }

    public void Do()
    {
        instance.GetNextFileName();
    }

    public void Undo()
    {
        instance.TrySave(protectionKey);
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionUnprotectModel(), instance.Name);
    }
}

/// <summary>Undo behavior for clearing the training of a neural network model.</summary>
internal class ClearSeriesCommand : IUndoableAction
{
    private readonly FeedforwardModel networkModel;
    private readonly int[] hiddenNodeCounts;
    private readonly float[][,] weights;
    private readonly float[][] biases;
    private readonly TrainerParameters settings;
    private readonly DateTime? trainedAt;

    public ClearSeriesCommand(FeedforwardModel networkModel)
    {
        this.networkModel = networkModel;
        // Everything Do discards is captured here so Undo can rebuild the layers, weights, biases,
        // settings and training time.
        hiddenNodeCounts = networkModel.GetHiddenNodeCounts();
        weights = networkModel.GetWeights();
        biases = networkModel.GetBiases();
        settings = networkModel.ToSettings();
        trainedAt = networkModel.GetTrainedAt();
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionUntrainNeuralNetworkModel(), networkModel.Name);
    }

    public void Do()
    {
        networkModel.ClearLayers();
        // Clearing also resets the trainer settings to their defaults and, on the next line, sets
        // the training time to null.
        networkModel.ApplySettings(TrainerParameters.CreateDefault());
        ((NeuralNetworkModel)networkModel).SetTrainedAt(null);
    }

    public void Undo()
    {
        networkModel.BuildLayers(hiddenNodeCounts);
        networkModel.SetWeights(weights);
        networkModel.SetBiases(biases);
        networkModel.ApplySettings(settings);
        ((NeuralNetworkModel)networkModel).SetTrainedAt(trainedAt);
    }
}

/// <summary>Undo behavior for updating a model's external view from an instance.</summary>
internal class UpdateExternalViewCommand : IUndoableAction
{
    private readonly AttachedObjectType _instance;
    private readonly FacilityModel _modelInfo;
    private readonly ExternalInfo _externalView;
    private string originalView;
    private string newView;
    private List<Location2> originalRestorePoints;
    private List<Location2> newRestorePoints;

    public UpdateExternalViewCommand(AttachedObjectType instance)
    {
        // Construction fails early. The instance must not be null, and its definition must be a
        // FacilityModel whose secondary context is an ExternalInfo.
        if (instance == null)
        {
            throw new ArgumentNullException(nameof(instance));
        }

        _instance = instance;
        _modelInfo = instance.Definition as FacilityModel;
        _externalView = _modelInfo?.GetSecondaryContext() as ExternalInfo;
        if (_modelInfo == null || _externalView == null)
        {
            throw new InvalidOperationException("The selected instance does not have an updateable External View definition.");
        }
    }

    public void Do()
    {
        // originalView is null until the first Do stores a definition. So the first Do builds the
        // view from the instance and records both the before and after states, while later Do
        // calls reload the recorded after state. If GetViewDefinition returns null, the next Do
        // takes this branch again.
        if (originalView == null)
        {
            originalView = _externalView.GetViewDefinition();
            originalRestorePoints = CaptureNodeLocations();
            // The clear and rebuild run inside the scope returned by BeginUpdate, and the using
            // block disposes that scope even if a step throws.
            using (_externalView.BeginUpdate())
            {
                _externalView.Clear();
                _externalView.SetFromInstance(_instance, true);
                // Node locations are set after the view is rebuilt but before the after state is
                // captured, so newRestorePoints includes them.
                ApplyInstanceOffsets();
            }

            newView = _externalView.GetViewDefinition();
            newRestorePoints = CaptureNodeLocations();
        }
        else
        {
            using (_externalView.BeginUpdate())
            {
                _externalView.Clear();
                _externalView.LoadDefinition(newView, _modelInfo);
                RestoreNodeLocations(newRestorePoints);
            }
        }
    }

    public void Undo()
    {
        using (_externalView.BeginUpdate())
        {
            _externalView.Clear();
            _externalView.LoadDefinition(originalView, _modelInfo);
            RestoreNodeLocations(originalRestorePoints);
        }
    }

    public override string ToString()
    {
        return string.Format("Update '{0}' External View From This", _modelInfo.Name);
    }

    private List<Location2> CaptureNodeLocations()
    {
        // Locations are stored by index, in Nodes order, and RestoreNodeLocations pairs them back
        // in the same order.
        var list = new List<Location2>(_modelInfo.Nodes.Count);
        for (int i = 0; i < _modelInfo.Nodes.Count; ++i)
        {
            ExternalNode item = _modelInfo.Nodes[i];
            list.Add(_modelInfo.GetNodeLocation(item));
        }

        return list;
    }

    private void RestoreNodeLocations(List<Location2> rps)
    {
        // If there is no saved list, or the node count has changed since capture, the locations
        // are left as loaded, because pairing by index would no longer match.
        if (rps == null)
        {
            return;
        }

        if (_modelInfo.Nodes.Count != rps.Count)
        {
            return;
        }

        for (int i = 0; i < _modelInfo.Nodes.Count; ++i)
        {
            _modelInfo.SetNodeLocation(_modelInfo.Nodes[i], rps[i]);
        }
    }

    private void ApplyInstanceOffsets()
    {
        var rps = _modelInfo.Nodes;
        var sn = _instance.ExternalNodes;
        // Nodes are paired by index with the instance's external nodes. If the two counts differ,
        // no offsets are applied.
        if (rps.Count != sn.Count)
        {
            return;
        }

        for (int i = 0; i < rps.Count; ++i)
        {
            ExternalNode rp = rps[i];
            // Each node is placed at its instance node's offset from the instance location,
            // measured from the origin. For example, an instance at (10,5,0) with an instance node
            // at (12,5,0) gives a node location of (2,0,0).
            GalteZa.FacilityDirection delta = sn[i].Location - _instance.Location;
            _modelInfo.SetNodeLocation(rp, Location2.Origin + new DoubleVector3(delta.dX, delta.dY, delta.dZ));
        }
    }
}

/// <summary>Undo behavior for updating a definition's property defaults from an instance.</summary>
internal class RunWithSessionCommand : IUndoableAction
{
    private readonly ProjectController ownerControl;
    private readonly PropertyGridController propertyGrid;
    private readonly AttachedObjectType instance;
    private readonly FacilityModel definition;
    private object savedValues;

    public RunWithSessionCommand(ProjectController ownerControl, PropertyGridController propertyGrid, AttachedObjectType instance)
    {
        this.ownerControl = ownerControl;
        this.propertyGrid = propertyGrid;
        this.instance = instance;
        definition = instance.Definition as FacilityModel;
    }

    public void Do()
    {
        // The grid's refresh guard is held only while the values change and is released in finally
        // before the explicit Refresh. With no grid there is neither a guard nor a refresh.
        UpdateLock.UpdateScope? scope = propertyGrid?.refreshGuard.Enter();
        try
        {
            // The first Do captures the instance's values into the definition and keeps what
            // CaptureInitialValues returns. Every later call passes the saved object to
            // RestoreInitialValues and keeps the state it returns in place of what it replaced, so
            // Do and Undo toggle between the two sets.
            if (savedValues == null)
            {
                savedValues = definition.CaptureInitialValues(instance);
            }
            else
            {
                savedValues = definition.RestoreInitialValues(savedValues);
            }
        }
        finally
        {
            scope?.Dispose();
        }

        propertyGrid?.Refresh();
    }

    public void Undo()
    {
        UpdateLock.UpdateScope? scope = propertyGrid?.refreshGuard.Enter();
        try
        {
            // Undo passes the saved object in and keeps the returned one, which the next redo
            // restores.
            savedValues = definition.RestoreInitialValues(savedValues);
        }
        finally
        {
            scope?.Dispose();
        }

        propertyGrid?.Refresh();
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionUpdateDefinitionPropertyDefaultsFromInstance(), definition.Name, instance.InstanceName);
    }
}

/// <summary>Undo behavior for replacing a neural network model with one read from ONNX.</summary>
internal class ReplaceModelCommand : IUndoableAction
{
    private readonly NeuralNetworkModel networkModel;
    private readonly Onnx.ModelProto oldModelProto;
    private readonly DateTime? oldTrainedAt;
    private readonly Onnx.ModelProto newModelProto;
    private readonly DateTime? newTrainedAt;

    public ReplaceModelCommand(NeuralNetworkModel networkModel, Onnx.ModelProto newModelProto)
    {
        this.networkModel = networkModel;
        // The current model is turned into a proto now so Undo can restore it. The new training
        // time is the moment of construction, in UTC.
        oldModelProto = networkModel.ToModelProto();
        oldTrainedAt = networkModel.GetTrainedAt();
        this.newModelProto = newModelProto;
        newTrainedAt = DateTime.UtcNow;
    }

    public override string ToString()
    {
        return string.Format(LocalizedStrings.ActionUpdateNeuralNetworkModelFromOnnx(), networkModel.Name);
    }

    public void Do()
    {
        networkModel.SetModelProto(newModelProto);
        networkModel.SetTrainedAt(newTrainedAt);
    }

    public void Undo()
    {
        networkModel.SetModelProto(oldModelProto);
        networkModel.SetTrainedAt(oldTrainedAt);
    }
}
