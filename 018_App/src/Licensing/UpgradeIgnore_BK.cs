/*
 * Fluent builder for a process, entered through IBuilderStart.Begin. Each step method returns the
 * builder so calls chain, and End returns the built App.Processing.tW, the same type IStepFactory
 * takes. Unlike IProcessBuilder there is no GoTo, and Create also has a quantity overload.
 */
using System;
using Dorvetec.DorvetecEnums;

namespace Licensing
{
    internal interface IBuilderStart
    {
        /// <summary>
        /// Starting point of a chain; every further step is called on the returned builder.
        /// </summary>
        IStepBuilder Begin { get; }
    }

    internal interface IStepBuilder
    {
        /// <summary>
        /// Adds a step of type T; the constraints require T to be a U.Ue&lt;V&gt; whose V is a
        /// U.UE&lt;V&gt; of itself.
        /// </summary>
        IStepBuilder Step<T, V>() where T : U.Ue<V> where V : U.UE<V>;

        /// <summary>
        /// Same as the parameterless Step, plus a callback that receives the T instance to
        /// configure it.
        /// </summary>
        IStepBuilder Step<T, V>(Action<T> configure) where T : U.Ue<V> where V : U.UE<V>;

        IStepBuilder BranchTo(Action<Grids.mD> branch);

        IStepBuilder Label(string name);

        /// <summary>
        /// Finishes the chain and returns the built process, so no step can follow it.
        /// </summary>
        App.Processing.tW End();

        IStepBuilder Decide(string condition);

        IStepBuilder Assign(string stateVariable, string newValue);

        IStepBuilder Assign(string stateVariable, string newValue, int index);

        IStepBuilder Delay(string delayTime);

        IStepBuilder DelayUntil(string dateTime);

        IStepBuilder Create(string objectName);

        /// <summary>
        /// This overload adds an int quantity to Create.
        /// </summary>
        IStepBuilder Create(string objectName, int quantity);

        IStepBuilder Destroy();

        IStepBuilder Destroy(string objectName);

        IStepBuilder DestroyParent();

        IStepBuilder SetNode(string nodeName);

        IStepBuilder SetNode(string nodeName, string objectName);

        IStepBuilder SetNodeById(string nodeId);

        IStepBuilder SetNodeByCondition(string condition);

        IStepBuilder SetNodeBySequence();

        /// <summary>
        /// Only tableName is required; the object type defaults to AssociatedObject and both names
        /// to null.
        /// </summary>
        IStepBuilder AddRow(string tableName, SetTableObjectType objectType = SetTableObjectType.AssociatedObject, string objectOrElementName = null, string keyColumnExpressionValue = null);

        IStepBuilder SetRow(string tableName, string rowNumber, SetTableObjectType objectType = SetTableObjectType.AssociatedObject, string objectOrElementName = null);

        /// <summary>
        /// removeType defaults to the default value of RemoveRowsType.
        /// </summary>
        IStepBuilder RemoveRows(string tableName, RemoveRowsType removeType = default, RemoveRowsObjectType objectType = RemoveRowsObjectType.AssociatedObject, string objectOrElementName = null);

        IStepBuilder EndTransfer();

        IStepBuilder Transfer(TransferFromType fromType, TransferToType toType, string toName = null);

        IStepBuilder Transfer(TransferFromType fromType, TransferToType toType, string toName, string nodeName);

        IStepBuilder Execute(string processName);

        IStepBuilder ExecuteWithoutWait(string processName);

        IStepBuilder Fire(string eventName);

        IStepBuilder Wait(string eventName);

        IStepBuilder Seize(OwnerType ownerType, ObjectSeizeType seizeType, string resourceName);

        IStepBuilder Release(OwnerType ownerType, ObjectSeizeType seizeType, string resourceName);

        /// <summary>
        /// index and numberOfObservations are optional and default to null.
        /// </summary>
        IStepBuilder Tally(string tallyStatistic, string value, int? index = null, string numberOfObservations = null);

        IStepBuilder TallyTimeBetween(string tallyStatistic, string numberOfObservations = null);
    }
}
