/*
 * Builds listeners that link one expression evaluator to change notifications from its parent
 * object. Each notification method asks the evaluator whether it references the changed item, and
 * only on a match calls Update with the change kind. Create wraps two delegates: Update runs
 * updateAction, and Refresh runs the optional refresh action. Event, table-key, day-pattern,
 * rate-table and neural-network-model notifications are ignored. CollectReferencedObjects forwards
 * to the evaluator so callers can gather everything it references.
 */
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.Properties;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using PropertyGrid;
using System;
using ValueProviders;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace Engine
{
  internal class ReferenceListenerFactory
  {
    /// <summary>
    /// refreshIfInErrorAction may be null, in which case Refresh does nothing; updateAction must
    /// not be null, because Update calls it without a check.
    /// </summary>
    public static IParentObjectListener Create(IExpressionEvaluator expression, System.Action<ChangeKind> updateAction, System.Action<ReferenceKind> refreshIfInErrorAction = null)
    {
      return new ReferenceListenerFactory.DelegateReferenceListener(expression, updateAction, refreshIfInErrorAction);
    }

    /// <summary>
    /// Turns each parent-object notification into a reference test against the evaluator;
    /// subclasses decide what Update and Refresh do.
    /// </summary>
    public abstract class ReferenceListenerBase : IParentObjectListener
    {
      /// <summary>
      /// May be null; every handler tests this first and then does nothing.
      /// </summary>
      protected IExpressionEvaluator referencedObject;

      protected abstract void Update(ChangeKind changeKind);

      public abstract void Refresh(ReferenceKind referenceKind);

      public ReferenceListenerBase(IExpressionEvaluator expression) => this.referencedObject = expression;

      public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesPropertyReference(property))
          return;
        this.Update(changeKind);
      }

      public void UpdateForParentObjectStateChange(StateVariable2 state, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesStateReference(state))
          return;
        this.Update(changeKind);
      }

      public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeKind changeKind)
      {
      }

      public void UpdateForParentObjectMemberElementChange(Element element, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesElementReference(element))
          return;
        this.Update(changeKind);
      }

      public void UpdateForParentObjectListChange(ListDefinition list, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesListReference(list))
          return;
        this.Update(changeKind);
      }

      /// <summary>
      /// A change to any row of a list triggers Update when the list itself is referenced; the row
      /// is not examined.
      /// </summary>
      public void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow row, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesListReference(list))
          return;
        this.Update(changeKind);
      }

      public void UpdateForParentObjectTableChange(Table2 table, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesTableReference(table))
          return;
        this.Update(changeKind);
      }

      /// <summary>
      /// Likewise, any column change of a referenced table triggers Update without checking the
      /// column.
      /// </summary>
      public void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesTableReference(table))
          return;
        this.Update(changeKind);
      }

      public void UpdateForParentObjectTableKeyChange(Table2 table, TableRow row, PropertyInstance key, ChangeKind changeKind)
      {
      }

      public void UpdateForParentObjectWorkScheduleChange(WorkSchedule schedule, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesScheduleReference(schedule))
          return;
        this.Update(changeKind);
      }

      public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeKind changeKind)
      {
      }

      public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 matrix, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesChangeoverMatrixReference(matrix))
          return;
        this.Update(changeKind);
      }

      public void UpdateForParentObjectLookupTableChange(UserFunctionTable lookupTable, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesLookupTableReference(lookupTable))
          return;
        this.Update(changeKind);
      }

      public void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeKind changeKind)
      {
      }

      public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeKind changeKind)
      {
      }

      public void UpdateForParentObjectTokenDefinitionChange(TokenDefinition tokenDefinition, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesTokenDefinitionReference(tokenDefinition))
          return;
        this.Update(changeKind);
      }

      /// <summary>
      /// A library definition change is matched through the object-definition reference test.
      /// </summary>
      public void UpdateForParentObjectLibraryDefinitionChange(FacilityModel definition, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesObjectDefinitionReference(definition))
          return;
        this.Update(changeKind);
      }

      public void UpdateForParentObjectTransferPointChange(ExternalNode transferPoint, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesTransferPointReference(transferPoint))
          return;
        this.Update(changeKind);
      }

      public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesExpressionFunctionReference(function))
          return;
        this.Update(changeKind);
      }

      public void UpdateForParentObjectInputParameterChange(InputParameter2 inputParameter, ChangeKind changeKind)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesInputParameterReference(inputParameter))
          return;
        this.Update(changeKind);
      }

      /// <summary>
      /// Only the function name is known here, so the fixed change kind ChangeKind.CmD is passed to
      /// Update.
      /// </summary>
      public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
      {
        if (this.referencedObject == null || !this.referencedObject.MakesElementFunctionReference(functionName))
          return;
        this.Update(ChangeKind.CmD);
      }

      /// <summary>
      /// With no evaluator, nothing is added to the collector.
      /// </summary>
      public void CollectReferencedObjects(IReferenceCollector collector)
      {
        if (this.referencedObject == null)
          return;
        this.referencedObject.CollectReferencedObjects(collector);
      }
    }

    /// <summary>
    /// Listener whose Update and Refresh forward to the delegates given to Create.
    /// </summary>
    private class DelegateReferenceListener : ReferenceListenerBase
    {
      private readonly System.Action<ChangeKind> updateAction;
      private readonly System.Action<ReferenceKind> refreshAction;

      public DelegateReferenceListener(IExpressionEvaluator expression, System.Action<ChangeKind> updateAction, System.Action<ReferenceKind> refreshAction = null)
        : base(expression)
      {
        this.updateAction = updateAction;
        this.refreshAction = refreshAction;
      }

      /// <summary>
      /// A missing refresh delegate makes this a no-op rather than an error.
      /// </summary>
      public override void Refresh(ReferenceKind referenceKind)
      {
        System.Action<ReferenceKind> action = this.refreshAction;
        if (action == null)
          return;
        action(referenceKind);
      }

      protected override void Update(ChangeKind changeKind) => this.updateAction(changeKind);
    }
  }
}
