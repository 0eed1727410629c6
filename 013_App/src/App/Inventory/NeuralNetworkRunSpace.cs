/*
 * Builds a run-time wrapper around a neural-network element: it produces predictions when asked,
 * and it records training samples as simulated entities pass trigger events. Initialize with reset
 * resolves the network from the element's ModelName and sizes the shared feature buffer. When
 * training data is being gathered, it also subscribes two sets of triggers. Save-inputs events
 * store evaluated inputs under a key in _observations. Save-actual events then pair the actual
 * output with the stored inputs under the same key and hand the pair to the network's AddSample.
 * Clear tears all of this down, so Evaluate returns NaN until the next reset.
 */
namespace App.Inventory;

using App.Bindings;
using App.Collections;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Storage;
using App.Tables;
using App.Tokens;
using AddInContexts;
using AddInRegistry;
using AutoCompleteProviders;
using Constraints;
using Engine;
using System;
using System.Collections.Generic;


internal class NeuralNetworkRunSpace : ElementRunSpace
{
    /// <summary>
    /// Filled with an `as` cast, so it is null when Definition is not a NeuralNetworkElement; the
    /// methods that read expressions dereference it directly.
    /// </summary>
    private readonly NeuralNetworkElement _element;

    public NeuralNetworkRunSpace(ObjectRunSpace parentNode, SimulationRun session, Element modelOwner)
        : base(parentNode, session, modelOwner)
    {
        _element = Definition as NeuralNetworkElement;
    }
    /// <summary>
    /// Resolved from the element's ModelName on each reset and set to null by Clear; Evaluate
    /// returns NaN whenever it is null.
    /// </summary>
    private NeuralNetworkModel _prediction;
    /// <summary>
    /// Created lazily on the first trained Evaluate and reused for every later call; Clear disposes
    /// it and sets it back to null.
    /// </summary>
    private InferenceSessionBase _inference;
    /// <summary>
    /// One buffer shared by every Evaluate call and overwritten each time. It is sized by
    /// GetNetwork().BB() at reset, is empty when no network resolved, and is null after Clear.
    /// </summary>
    private double[] _featureVals;
    /// <summary>
    /// True makes GetKey use the entity's hierarchical name instead of evaluating
    /// TrainingKeyExpression; it is set at the end of AddObservationOutputtables.
    /// </summary>
    private bool _isKeyEntityBased;
    /// <summary>
    /// Inputs captured by a save-inputs event, keyed by training key, waiting for the save-actual
    /// event with the same key. Each entry is removed once it becomes a sample.
    /// </summary>
    private readonly Dictionary<string, double[]> _observations = new Dictionary<string, double[]>();
    /// <summary>
    /// Holds every trigger that was subscribed, so ClearObservationOutputtables can disable them
    /// all together.
    /// </summary>
    private readonly List<EventTrigger> _observationListenerControls = new List<EventTrigger>(0);

    public NeuralNetworkModel GetNetwork() => _prediction;

    private void SetPrediction(NeuralNetworkModel value) => _prediction = value;

    /// <summary>
    /// Fills values with one evaluated input expression per slot; a count mismatch is reported and
    /// evaluation runs only for the entries that fit the array.
    /// </summary>
    private void GetFeatures(IRunSpaceContext entity, ObjectRunSpace node, double[] values)
    {
        // The proxy resolves variables relative to node and its CurrentLocationParent. The `using`
        // block disposes it only after every slot has been evaluated.
        using (ElementRunSpaceProxy variableResolver = GetRunSpaceContext().GetRunSpacePool().A(node, node?.CurrentLocationParent, ParentObjectRunSpace2, null))
        {
            int featureCount = _element.InputValueExpressions().A(variableResolver, ParentObjectRunSpace2, this);
            if (featureCount != values.Length)
                ErrorReporter.Report(entity, string.Format(ResourceStrings.lr(), HierarchicalName, featureCount.ToString(), values.Length.ToString()));

            // Example: 5 expressions and a 4-slot array are reported and fill slots 0 to 3. With 5
            // expressions and a 6-slot array, slot 5 is not written and keeps whatever it already
            // held.
            for (int i = 0; i < Math.Min(featureCount, values.Length); i++)
            {
                using (TableCellCursor args = _element.InputValueExpressions().A(i, variableResolver, ParentObjectRunSpace2, this, DefinitionKind.CRg))
                {
                    ResolvedSlot<ExpressionProperty> expr = args.GetSlot<ExpressionProperty>(0);
                    values[i] = (double)expr.Evaluate(variableResolver, ParentObjectRunSpace2, i);
                }
            }

        }
    }

    /// <summary>
    /// Returns NaN when no network is resolved. An untrained network gets the baseline value of the
    /// single input expression. A trained network gets the inference result on the current feature
    /// values.
    /// </summary>
    public double Evaluate(IRunSpaceContext entity, ObjectRunSpace node)
    {
        //  If there's no Prediction, skip this.
        if (GetNetwork() == null)
            return double.NaN;

        double prediction = double.NaN;
        if (!GetNetwork().IsTrained)
        {
            // Untrained networks never touch _featureVals or _inference; only the baseline
            // expression is evaluated.
            prediction = BaselinePrediction(node);
            if (entity.TraceFlag)
            {
                string startTrace = ResourceStrings.aSF();
                var message = string.Format(startTrace, HierarchicalName, prediction.ToString(), node?.HierarchicalName ?? "<nothing>", _element.InputValueExpression().e(entity, ParentObjectRunSpace2));
                ((ITraceSink)entity).traceMethod(entity as TokenRunSpace, ExperimentPhase.Member0, message);
            }
        }
        else
        {
            // Overwrites the shared buffer in place, so the values traced and sent to inference
            // below are the ones for this node.
            GetFeatures(entity, node, _featureVals);
            if (entity.TraceFlag)
            {
                string startTrace = ResourceStrings.aSD();
                var message = string.Format(startTrace, HierarchicalName, (GetNetwork() != null ? GetNetwork().BB() : 0).ToString(), node?.HierarchicalName ?? "<nothing>");
                ((ITraceSink)entity).traceMethod(entity as TokenRunSpace, ExperimentPhase.Member0, message);
            }
            try
            {
                if (_inference is null)
                {
                    // Created at most once per reset-to-Clear cycle. If creation returns null,
                    // prediction stays NaN and creation is retried on the next call.
                    _inference = GetNetwork().CreateInferenceSession();
                }
                if(_inference is not null)
                {
                    // Inference takes single precision, so each double is narrowed. For example,
                    // 0.1 becomes the nearest float, about 0.100000001.
                    prediction = _inference.Run(Array.ConvertAll(_featureVals, d => (float)d));
                }
            }
            catch (Exception exc)
            {
                // A failure in creating or running the session is reported with the feature values
                // and does not propagate. The method then returns the NaN it started with.
                ErrorReporter.Report(entity, string.Format(ResourceStrings.lp(), HierarchicalName, node?.HierarchicalName ?? "<nothing>", (_featureVals != null && _featureVals.Length > 0 ? string.Join(",", _featureVals) : "<unspecified>"), exc.Message));
            }
            if (entity.TraceFlag)
            {
                string startTrace = ResourceStrings.aSd();
                var message = string.Format(startTrace, HierarchicalName, prediction.ToString(), node?.HierarchicalName ?? "<nothing>", (_featureVals != null && _featureVals.Length > 0 ? string.Join(",", _featureVals) : "<unspecified>"));
                ((ITraceSink)entity).traceMethod(entity as TokenRunSpace, ExperimentPhase.Member0, message);
            }
        }
        return prediction;
    }

    /// <summary>
    /// Uses the singular InputValueExpression rather than the input table, so it needs no feature
    /// count and works before training.
    /// </summary>
    private double BaselinePrediction(ObjectRunSpace node)
    {
        using (ElementRunSpaceProxy variableResolver = GetRunSpaceContext().GetRunSpacePool().A(node, node?.CurrentLocationParent, ParentObjectRunSpace2, null))
        {
            return (double)_element.InputValueExpression().A(variableResolver, ParentObjectRunSpace2, this, null);
        }
    }

    private void OnObservationsEnded(object sender, EventFiredArgs eventArgs)
    {
        // A fresh array for each event instead of _featureVals, because the array is stored in
        // _observations and must not be overwritten by later evaluations.
        double[] observations = new double[GetNetwork().BB()];
        GetFeatures(this, eventArgs.AssociatedRunSpace(), observations);

        var key = GetKey(eventArgs.AssociatedRunSpace());

        if (TraceFlag)
        {
            string infoMessage = string.Format(ResourceStrings.aSe(), HierarchicalName, string.Join(",", observations), key);
            traceMethod(null, ExperimentPhase.Member0, infoMessage);
        }
        // A duplicate key is reported and the first stored inputs are kept; the new inputs are
        // dropped.
        if (_observations.ContainsKey(key))
        {
            ErrorReporter.Report(this, string.Format(ResourceStrings.lq(), HierarchicalName, string.Join(",", observations), key));
            return;
        }
        _observations.Add(key, observations);
    }
    private void OnOutputtablesEnded(object sender, EventFiredArgs eventArgs)
    {
        double output = GetOutput(eventArgs.AssociatedRunSpace());

        var key = GetKey(eventArgs.AssociatedRunSpace());
        if (TraceFlag)
        {
            string infoMessage = string.Format(ResourceStrings.aSE(), HierarchicalName, output.ToString(), key);
            traceMethod(null, ExperimentPhase.Member0, infoMessage);
        }
        // An output whose key has no stored inputs is reported and produces no sample.
        if (!_observations.TryGetValue(key, out double[] observations))
        {
            ErrorReporter.Report(this, string.Format(ResourceStrings.lR(), HierarchicalName, output.ToString(), key));
            return;
        }
        if (TraceFlag)
        {
            string message = ResourceStrings.aSc();
            var props = new object[] { HierarchicalName, string.Join(",", observations), output.ToString(), GetNetwork().Name };
            string infoMessage = string.Format(message, props);
            traceMethod(null, ExperimentPhase.Member0, infoMessage);
        }

        // Removing the pending entry first means a later output with the same key will not reuse
        // these inputs.
        _observations.Remove(key);

        GetNetwork().AddSample(observations, output);

        // In GenerateNeuralNetworkTrainingData mode, the triggers are disabled once the sample
        // count equals the training-data count. For example, with a count of 500, the 500th sample
        // stops further collection for this run space.
        if (GetRunSpaceContext().GetRunMode() == ExperimentRunner.RunMode.GenerateNeuralNetworkTrainingData)
        {
            if(GetNetwork().GetSampleCount() == GetNetwork().GetTrainingDataCount())
                ClearObservationOutputtables();
        }
    }
    private double GetOutput(ObjectRunSpace node)
    {
        using (ElementRunSpaceProxy variableResolver = GetRunSpaceContext().GetRunSpacePool().A(node, node?.CurrentLocationParent, ParentObjectRunSpace2, null))
        {
            return (double)_element.ActualValueExpression().A(variableResolver, ParentObjectRunSpace2, this, null);
        }
    }

    /// <summary>
    /// Both the input and output handlers call this with the event's run space, so the two sides
    /// pair up only when they yield the same string.
    /// </summary>
    private string GetKey(ObjectRunSpace node)
    {
        if (_isKeyEntityBased)
            return node?.HierarchicalName;

        using (ElementRunSpaceProxy variableResolver = GetRunSpaceContext().GetRunSpacePool().A(node, node?.CurrentLocationParent, ParentObjectRunSpace2, null))
        {
            return (string)_element.TrainingKeyExpression().A(variableResolver, ParentObjectRunSpace2, this, null);
        }
    }

    private void AddObservationOutputtables()
    {
        // Subscribes rows from two tables. SaveInputsTriggers rows call OnObservationsEnded and
        // SaveActualTriggers rows call OnOutputtablesEnded. In each row, slot 0 names the event
        // and slot 1 is the condition.
        int observationCount = _element.SaveInputsTriggers().A(this, ParentObjectRunSpace2, this);
        for (int i = 0; i < observationCount; i++)
        {
            using (TableCellCursor expression = _element.SaveInputsTriggers().A(i, this, ParentObjectRunSpace2, this, DefinitionKind.CRg))
            {
                ElementEvent elementEvent = ElementResolver.ResolveChangeoverMatrixByProperty(this, expression.GetSlot<EventNameProperty>(0), i);
                ResolvedSlot<ExpressionProperty> condition = expression.GetSlot<ExpressionProperty>(1);

                // A row whose event does not resolve, or whose Subscribe returns null, is skipped
                // and is never tracked for disabling.
                EventTrigger query = elementEvent?.Subscribe(this, condition, TableSource.Empty, i, new EventHandler<EventFiredArgs>(OnObservationsEnded), false);
                if (query != null)
                {
                    _observationListenerControls.Add(query);
                }
            }
        }
        observationCount = _element.SaveActualTriggers().A(this, ParentObjectRunSpace2, this);
        for (int i = 0; i < observationCount; i++)
        {
            using (TableCellCursor expression = _element.SaveActualTriggers().A(i, this, ParentObjectRunSpace2, this, DefinitionKind.CRg))
            {
                ElementEvent elementEvent = ElementResolver.ResolveChangeoverMatrixByProperty(this, expression.GetSlot<EventNameProperty>(0), i);
                ResolvedSlot<ExpressionProperty> condition = expression.GetSlot<ExpressionProperty>(1);

                EventTrigger query = elementEvent?.Subscribe(this, condition, TableSource.Empty, i, new EventHandler<EventFiredArgs>(OnOutputtablesEnded), false);
                if (query != null)
                {
                    _observationListenerControls.Add(query);
                }
            }
        }
        // Compared with 0d, so _isKeyEntityBased is true only when this call evaluates to exactly
        // zero.
        _isKeyEntityBased = _element.TrainingKeyExpression().A(this, ParentObjectRunSpace2) == 0d;
    }
    private void ClearObservationOutputtables()
    {
        foreach (var trigger in _observationListenerControls)
        {
            trigger.Disable();
        }
        _observationListenerControls.Clear();
    }

    public override void Initialize(bool reset, bool resettingForCRN)
    {
        base.Initialize(reset, resettingForCRN);

        // A non-reset Initialize keeps the current network, buffer, triggers and pending
        // observations.
        if (reset)
        {
            SetPrediction(_element.ModelName().ResolveItem(this, ParentObjectRunSpace2));
            _featureVals = GetNetwork() != null ? new double[GetNetwork().BB()] : new double[0];
            // Triggers are subscribed in either of two cases. In GenerateNeuralNetworkTrainingData
            // mode, Bf() must be true and the sample count must still be below the training-data
            // count. In any other mode, the network must report IsCollectingTrainingData().
            if ((GetRunSpaceContext().GetRunMode() == ExperimentRunner.RunMode.GenerateNeuralNetworkTrainingData && (GetNetwork()?.Bf() ?? false) && GetNetwork().GetSampleCount() < GetNetwork().GetTrainingDataCount())
                || (GetRunSpaceContext().GetRunMode() != ExperimentRunner.RunMode.GenerateNeuralNetworkTrainingData && (GetNetwork()?.IsCollectingTrainingData() ?? false)))
            {
                AddObservationOutputtables();
            }
        }

    }

    /// <summary>
    /// The frame argument is not used. Triggers are disabled, pending inputs are discarded, the
    /// inference session is disposed and the network reference is dropped, so Initialize with reset
    /// must run again before Evaluate can return anything but NaN.
    /// </summary>
    public override void Clear(ResultKind frame)
    {
        ClearObservationOutputtables();
        _observations.Clear();
        _inference?.Dispose();
        _inference = null;
        _featureVals = null;
        SetPrediction(null);
    }
}
