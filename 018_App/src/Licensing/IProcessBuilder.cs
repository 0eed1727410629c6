/*
 * Fluent builder for a process: each step method returns the builder, so calls chain, while GoTo
 * and End return void and so close a chain. Label names a point in the chain, and GoTo takes a
 * label name. Arguments such as conditions, times and names are passed as strings, alongside enum
 * options for tables, transfers, seizes and releases.
 */
using System;
using Dorvetec.DorvetecEnums;

namespace Licensing
{
    internal interface IProcessBuilder
    {
        /// <summary>
        /// Adds a step of type T; the constraints require T to be a U.Ue&lt;V&gt; whose V is a
        /// U.UE&lt;V&gt; of itself.
        /// </summary>
        IProcessBuilder Step<T, V>() where T : U.Ue<V> where V : U.UE<V>;

        /// <summary>
        /// Same as the parameterless Step, plus a callback that receives the T instance to
        /// configure it.
        /// </summary>
        IProcessBuilder Step<T, V>(Action<T> configure) where T : U.Ue<V> where V : U.UE<V>;

        /// <summary>
        /// The branch callback receives a Grids.mD.
        /// </summary>
        IProcessBuilder BranchTo(Action<Grids.mD> branch);

        IProcessBuilder Label(string name);

        void GoTo(string label);

        void End();

        IProcessBuilder Decide(string condition);

        IProcessBuilder Assign(string stateVariable, string newValue);

        /// <summary>
        /// This overload adds an int index to the assignment.
        /// </summary>
        IProcessBuilder Assign(string stateVariable, string newValue, int index);

        IProcessBuilder Delay(string delayTime);

        IProcessBuilder DelayUntil(string dateTime);

        IProcessBuilder Create(string objectName);

        IProcessBuilder Destroy();

        IProcessBuilder Destroy(string objectName);

        IProcessBuilder DestroyParent();

        IProcessBuilder SetNode(string nodeName);

        IProcessBuilder SetNode(string nodeName, string objectName);

        IProcessBuilder SetNodeById(string nodeId);

        IProcessBuilder SetNodeByCondition(string condition);

        IProcessBuilder SetNodeBySequence();

        /// <summary>
        /// Only tableName is required; the object type defaults to AssociatedObject and both names
        /// to null.
        /// </summary>
        IProcessBuilder AddRow(string tableName, SetTableObjectType objectType = SetTableObjectType.AssociatedObject, string objectOrElementName = null, string keyColumnExpressionValue = null);

        IProcessBuilder SetRow(string tableName, string rowNumber, SetTableObjectType objectType = SetTableObjectType.AssociatedObject, string objectOrElementName = null);

        /// <summary>
        /// removeType defaults to the default value of RemoveRowsType.
        /// </summary>
        IProcessBuilder RemoveRows(string tableName, RemoveRowsType removeType = default, RemoveRowsObjectType objectType = RemoveRowsObjectType.AssociatedObject, string objectOrElementName = null);

        IProcessBuilder EndTransfer();

        IProcessBuilder Transfer(TransferFromType fromType, TransferToType toType, string toName = null);

        IProcessBuilder Transfer(TransferFromType fromType, TransferToType toType, string toName, string nodeName);

        IProcessBuilder Execute(string processName);

        IProcessBuilder ExecuteWithoutWait(string processName);

        IProcessBuilder Fire(string eventName);

        IProcessBuilder Wait(string eventName);

        IProcessBuilder Seize(OwnerType ownerType, ObjectSeizeType seizeType, string resourceName);

        IProcessBuilder Release(OwnerType ownerType, ObjectSeizeType seizeType, string resourceName);

        /// <summary>
        /// index and numberOfObservations are optional and default to null.
        /// </summary>
        IProcessBuilder Tally(string tallyStatistic, string value, int? index = null, string numberOfObservations = null);

        IProcessBuilder TallyTimeBetween(string tallyStatistic, string numberOfObservations = null);
    }
}
