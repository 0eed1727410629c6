/*
 * Chainable step list like IStepBuilder, but End returns the built ProcessElement and there is no
 * GoTo, so a chain finishes only through End. It also adds a Create overload that takes an int.
 * The generic Step accepts any typed step and an optional action on its definition type; the named
 * helpers cover the common steps.
 */
using App.Facility;
using AutoCompleteProviders;

using Dorvetec.DorvetecEnums;

using System;

namespace Engine
{
	interface IStepChain
	{
		IStepChain Step<T, V>() where T : DefinitionBase<V> where V : TypedStep<V>;
		IStepChain Step<T, V>(Action<T> action) where T : DefinitionBase<V> where V : TypedStep<V>;

		// Common steps
		IStepChain BranchTo(Action<SubProcessBuilder> action);
		IStepChain Label(string nextStepName);
		/// <summary>
		/// The only member that returns a ProcessElement instead of the chain, so no step call can
		/// follow it.
		/// </summary>
		ProcessElement End();
		IStepChain Decide(string expressionNames);
		IStepChain Assign(string nameValues, string incrementValues);
		IStepChain Assign(string nameValues, string incrementValues, int p2);
		IStepChain Delay(string delayTotaltimeExpression);
		IStepChain DelayUntil(string untilConditionExpression);
		IStepChain Create(string entityQuantityExpression);
		/// <summary>
		/// Overload with an extra int argument, which IStepBuilder does not have.
		/// </summary>
		IStepChain Create(string entityQuantityExpression, int p1);
		IStepChain Destroy();
		IStepChain Destroy(string numberToDestroyExpression);
		IStepChain DestroyParent();
		IStepChain SetNode(string nodeNameExpression);
		IStepChain SetNode(string nodeNameExpression, string restoreNodeNameExpression);
		IStepChain SetNodeById(string nodeIdExpression);
		IStepChain SetNodeByCondition(string conditionalExpression);
		IStepChain SetNodeBySequence();
		/// <summary>
		/// With the optional arguments, AddRow("T") uses AssociatedObject as the source and null
		/// for the object name and the key expression.
		/// </summary>
		IStepChain AddRow(string tableNameExpression, SetTableObjectType sourceType = SetTableObjectType.AssociatedObject, string objectOrElementName = null, string keyColumnExpressionValue = null);
		IStepChain SetRow(string tableNameExpression, string indexOrKeyExpression, SetTableObjectType objectSourceType = SetTableObjectType.AssociatedObject, string objectOrElementName = null);
		IStepChain RemoveRows(string tableNameExpression, RemoveRowsType rowsKeyType = RemoveRowsType.RemoveAllRows, RemoveRowsObjectType rowsObjType = RemoveRowsObjectType.AssociatedObject, string objectOrElementName = null);
		IStepChain EndTransfer();
		IStepChain Transfer(TransferFromType fromType, TransferToType toType, string toName = null);
		/// <summary>
		/// Overload resolution: Transfer(from, to, "X") picks the three-argument form, with "X" as
		/// toName; name a source only through this four-argument form.
		/// </summary>
		IStepChain Transfer(TransferFromType fromType, TransferToType toType, string fromName, string toName);

		IStepChain Execute(string expressionList);

		IStepChain ExecuteWithoutWait(string exec);

		IStepChain Fire(string expressionList);

		IStepChain Wait(string complianceExpression);

		IStepChain Seize(OwnerType ownerType, ObjectSeizeType type, string itemNamesExpression);
		IStepChain Release(OwnerType ownerType, ObjectSeizeType type, string capacityNamesExpression);

		IStepChain Tally(string nameExpression, string valueExpression, int? countingType = null, string numberOfObservations = null);
		IStepChain TallyTimeBetween(string nameExpression, string numberOfObservations = null);
	}
}
