/*
 * Fluent builder for process steps. Each step method returns IStepBuilder, so calls chain; GoTo
 * and End return void, so one of them closes a chain. The generic Step adds any typed step,
 * optionally with an action on its definition type. Named helpers cover the common steps, such as
 * decisions, assignments, delays, table rows, transfers, seizes, releases and tallies. IStepStart
 * gives the first step of a sequence as an IStepChain.
 */
using App.Facility;
using AutoCompleteProviders;

using Dorvetec.DorvetecEnums;

using System;

namespace Engine
{
	interface IStepBuilder
	{
		/// <summary>
		/// V must be a TypedStep of itself and T a DefinitionBase of that V, which ties each
		/// definition type to a single step type.
		/// </summary>
		IStepBuilder Step<T, V>() where T : DefinitionBase<V> where V : TypedStep<V>;
		/// <summary>
		/// The action receives a T, the definition type of the step being added.
		/// </summary>
		IStepBuilder Step<T, V>(Action<T> action) where T : DefinitionBase<V> where V : TypedStep<V>;

		// Common steps
		IStepBuilder BranchTo(Action<SubProcessBuilder> action);
		IStepBuilder Label(string nextStepName);
		/// <summary>
		/// Returns void, so GoTo can only be the last call in a chain.
		/// </summary>
		void GoTo(string p0);
		void End();
		IStepBuilder Decide(string expressionNames);
		IStepBuilder Assign(string nameValues, string incrementValues);
		IStepBuilder Assign(string nameValues, string incrementValues, int p2);
		IStepBuilder Delay(string delayTotaltimeExpression);
		IStepBuilder DelayUntil(string untilConditionExpression);
		IStepBuilder Create(string entityQuantityExpression);
		IStepBuilder Destroy();
		IStepBuilder Destroy(string numberToDestroyExpression);
		IStepBuilder DestroyParent();
		IStepBuilder SetNode(string nodeNameExpression);
		IStepBuilder SetNode(string nodeNameExpression, string restoreNodeNameExpression);
		IStepBuilder SetNodeById(string nodeIdExpression);
		IStepBuilder SetNodeByCondition(string conditionalExpression);
		IStepBuilder SetNodeBySequence();
		/// <summary>
		/// With the optional arguments, AddRow("T") uses AssociatedObject as the source and null
		/// for the object name and the key expression.
		/// </summary>
		IStepBuilder AddRow(string tableNameExpression, SetTableObjectType sourceType = SetTableObjectType.AssociatedObject, string objectOrElementName = null, string keyColumnExpressionValue = null);
		IStepBuilder SetRow(string tableNameExpression, string indexOrKeyExpression, SetTableObjectType objectSourceType = SetTableObjectType.AssociatedObject, string objectOrElementName = null);
		IStepBuilder RemoveRows(string tableNameExpression, RemoveRowsType rowsKeyType = RemoveRowsType.RemoveAllRows, RemoveRowsObjectType rowsObjType = RemoveRowsObjectType.AssociatedObject, string objectOrElementName = null);
		IStepBuilder EndTransfer();
		IStepBuilder Transfer(TransferFromType fromType, TransferToType toType, string toName = null);
		/// <summary>
		/// Overload resolution: Transfer(from, to, "X") binds to the three-argument form above, so
		/// "X" becomes the destination name; pass four arguments to name a source.
		/// </summary>
		IStepBuilder Transfer(TransferFromType fromType, TransferToType toType, string fromName, string toName);

		IStepBuilder Execute(string expressionList);

		IStepBuilder ExecuteWithoutWait(string exec);

		IStepBuilder Fire(string expressionList);

		IStepBuilder Wait(string complianceExpression);

		IStepBuilder Seize(OwnerType ownerType, ObjectSeizeType type, string itemNamesExpression);
		IStepBuilder Release(OwnerType ownerType, ObjectSeizeType type, string capacityNamesExpression);

		/// <summary>
		/// countingType and numberOfObservations default to null, so Tally(name, value) passes
		/// neither.
		/// </summary>
		IStepBuilder Tally(string nameExpression, string valueExpression, int? countingType = null, string numberOfObservations = null);
		IStepBuilder TallyTimeBetween(string nameExpression, string numberOfObservations = null);
	}

	interface IStepStart
	{
		/// <summary>
		/// the first step in a sequence of steps.
		/// </summary>
		IStepChain Begin { get; }
	}
}
