/*
 * Keeps the facility model's name registry, listeners, derived objects, validation error list and
 * change state in step as child definitions are added, removed, replaced or renamed. Most of the
 * structural operations fill a small state object (Item, or Previous, Index and Replacement),
 * adjust registered names, pass state.Notify to ProcessListeners over the derived scope, run
 * state.Apply on each object through ForEachObject, and end with Update or RequestUpdate. The
 * public Create/Delete pairs add a new expression or parameter to a typed collection, and the
 * expression deletes remove one only when this model owns it. ReparentFacility moves a derived
 * model from one base to another by synchronizing its collections inside a batch. It saves and
 * restores the update counters around that batch, and uses InstanceUpdateScope to hold instance
 * values while definitions change. The rest wires the SelectionChanged and ElementRemoved events
 * and name handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using App.Elements;
using App.Experimentation;
using App.FunctionBases;
using App.Inventory;
using App.Model;
using App.Properties;
using App.Support;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Constraints;
using Csv;
using PropertyGrid;
using Resources;
using ValueProviders;
using ChangeoverMatrix2 = ValueProviders.ChangeoverMatrix2;

namespace App.Facility
{
  internal partial class FacilityModel : ElementDefinitionBase, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery
  {
    /// <summary>
    /// Unregisters the matrix's name before raising the removed notification and before listeners
    /// and objects see the change, so they all run against a registry without it. It then drops the
    /// matrix's validation errors and marks the model modified.
    /// </summary>
    internal void AddElement( ChangeoverMatrix2 matrix )
    {
      ChangeoverMatrixChange state = new ChangeoverMatrixChange();
      state.Item = matrix;
      UnregisterName( state.Item.Name, state.Item );
      RaiseElementRemovedNotify( state.Item );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      ForEachObject( state.Apply );
      Runtime.GetValidationErrors().Remove( state.Item );
      Update( ChangeKind.Modified );
    }

    /// <summary>
    /// Puts newMatrix in place of oldMatrix at index. The old name is unregistered before the new
    /// one is registered, so a replacement with the same name does not meet its predecessor's
    /// entry. Listeners are notified before an update is requested, and each object applies the
    /// replacement last.
    /// </summary>
    internal void InsertElement( int index, ChangeoverMatrix2 oldMatrix, ChangeoverMatrix2 newMatrix )
    {
      ChangeoverMatrixReplace state = new ChangeoverMatrixReplace();
      state.Previous = oldMatrix;
      state.Index = index;
      state.Replacement = newMatrix;
      UnregisterName( state.Previous.Name, state.Previous );
      RegisterName( state.Replacement.Name, state.Replacement );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      RequestUpdate();
      ForEachObject( state.Apply );
    }

    /// <summary>
    /// AddNew creates the expression inside the resource usage log collection, and the method
    /// returns that new element.
    /// </summary>
    public ResourceUsageLogExpression CreateItem()
    {
      return GetResourceUsageLogExpressions().AddNew();
    }

    /// <summary>
    /// Removal happens only when GetOwner returns this model. An expression owned by another model
    /// is left in place, and the call does nothing.
    /// </summary>
    public void DeleteItem( ResourceUsageLogExpression expression )
    {
      if ( expression.GetOwner() == this )
        GetResourceUsageLogExpressions().Remove( expression );
    }

    /// <summary>
    /// Resource state log expressions follow the same create/owner-checked delete pattern as
    /// CreateItem and DeleteItem.
    /// </summary>
    public ResourceStateLogExpression CreateTask()
    {
      return GetResourceStateExpressions().AddNew();
    }

    public void DeleteTask( ResourceStateLogExpression expression )
    {
      if ( expression.GetOwner() == this )
        GetResourceStateExpressions().Remove( expression );
    }

    /// <summary>
    /// Capacity log expressions use the same AddNew and owner-checked Remove pair.
    /// </summary>
    public CapacityLogExpression CreateLink2()
    {
      return GetCapacityLogExpressions().AddNew();
    }

    public void DeleteLink( CapacityLogExpression expression )
    {
      if ( expression.GetOwner() == this )
        GetCapacityLogExpressions().Remove( expression );
    }

    public TaskLogExpression CreateNode()
    {
      return GetTaskLogExpressions().AddNew();
    }

    public void DeleteNode( TaskLogExpression expression )
    {
      if ( expression.GetOwner() == this )
        GetTaskLogExpressions().Remove( expression );
    }

    /// <summary>
    /// The element returned here comes from the task state log expression collection, typed as
    /// ProcessCollection.
    /// </summary>
    public ProcessCollection CreateConnector()
    {
      return GetTaskStateLogExpressions().AddNew();
    }

    public void DeleteConnector( ProcessCollection expression )
    {
      if ( expression.GetOwner() == this )
        GetTaskStateLogExpressions().Remove( expression );
    }

    public InfoLogExpression CreateResource()
    {
      return GetInfoLogExpressions().AddNew();
    }

    public void DeleteResource( InfoLogExpression expression )
    {
      if ( expression.GetOwner() == this )
        GetInfoLogExpressions().Remove( expression );
    }

    /// <summary>
    /// Constraint log expressions are created through AddNew. DeleteSource removes one only when
    /// this model is its owner.
    /// </summary>
    public ConstraintLogExpression CreateSource()
    {
      return GetConstraintExpressions().AddNew();
    }

    public void DeleteSource( ConstraintLogExpression expression )
    {
      if ( expression.GetOwner() == this )
        GetConstraintExpressions().Remove( expression );
    }

    public TransporterUsageLogExpression CreateSink()
    {
      return GetTransporterUsageLogExpressions().AddNew();
    }

    public void DeleteSink( TransporterUsageLogExpression expression )
    {
      if ( expression.GetOwner() == this )
        GetTransporterUsageLogExpressions().Remove( expression );
    }

    /// <summary>
    /// Material usage expressions follow the same AddNew and owner-checked Remove pair.
    /// </summary>
    public MaterialUsageExpression CreateQueue()
    {
      return GetMaterialUsageLogExpressions().AddNew();
    }

    public void DeleteQueue( MaterialUsageExpression expression )
    {
      if ( expression.GetOwner() == this )
        GetMaterialUsageLogExpressions().Remove( expression );
    }

    public InventoryReviewExpression CreateStation()
    {
      return GetInventoryReviewExpressions().AddNew();
    }

    public void DeleteStation( InventoryReviewExpression expression )
    {
      if ( expression.GetOwner() == this )
        GetInventoryReviewExpressions().Remove( expression );
    }

    public StateObservationLogExpression CreateRoute()
    {
      return GetStateObservationLogExpressions().AddNew();
    }

    public void DeleteRoute( StateObservationLogExpression expression )
    {
      if ( expression.GetOwner() == this )
        GetStateObservationLogExpressions().Remove( expression );
    }

    public TallyObservationLogExpression CreateTimer()
    {
      return GetTallyObservationLogExpressions().AddNew();
    }

    public void DeleteTimer( TallyObservationLogExpression expression )
    {
      if ( expression.GetOwner() == this )
        GetTallyObservationLogExpressions().Remove( expression );
    }

    /// <summary>
    /// Periodic output statistic expressions follow the same AddNew and owner-checked Remove pair.
    /// So do the periodic state and periodic tally expressions below.
    /// </summary>
    public PeriodicOutputStatisticLogExpression CreateGate()
    {
      return GetPeriodicOutputStatisticLogExpressions().AddNew();
    }

    public void DeleteGate( PeriodicOutputStatisticLogExpression expression )
    {
      if ( expression.GetOwner() == this )
        GetPeriodicOutputStatisticLogExpressions().Remove( expression );
    }

    public PeriodicStateLogExpression CreateBuffer()
    {
      return GetPeriodicStateLogExpressions().AddNew();
    }

    public void DeleteBuffer( PeriodicStateLogExpression expression )
    {
      if ( expression.GetOwner() == this )
        GetPeriodicStateLogExpressions().Remove( expression );
    }

    public PeriodicTallyLogExpression CreateCounter()
    {
      return GetPeriodicTallyLogExpressions().AddNew();
    }

    public void DeleteCounter( PeriodicTallyLogExpression expression )
    {
      if ( expression.GetOwner() == this )
        GetPeriodicTallyLogExpressions().Remove( expression );
    }

    /// <summary>
    /// Inserts the schedule at index. Its name is registered and each object applies the insert,
    /// whatever model owns the schedule. The ElementRemoved event and the Modified update fire only
    /// when this model owns it.
    /// </summary>
    internal void RemoveElementAt( App.Experimentation.WorkSchedule schedule, int index )
    {
      InsertWorkSchedule state = new InsertWorkSchedule();
      state.Index = index;
      state.Item = schedule;
      RegisterName( state.Item.Name, state.Item );
      ForEachObject( state.Apply );
      RequestUpdate();
      if ( state.Item.IsOwnedBy( this ) )
      {
        RaiseElementRemoved( state.Item );
        Update( ChangeKind.Modified );
      }
    }

    /// <summary>
    /// Unregisters the schedule's name, notifies listeners, and applies the change to each object.
    /// It then clears the schedule's validation errors. Only a schedule owned by this model marks
    /// the model modified.
    /// </summary>
    internal void RemoveElement( App.Experimentation.WorkSchedule schedule )
    {
      WorkScheduleChange state = new WorkScheduleChange();
      state.Item = schedule;
      UnregisterName( state.Item.Name, state.Item );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      ForEachObject( state.Apply );
      Runtime.GetValidationErrors().Remove( state.Item );
      if ( state.Item.IsOwnedBy( this ) )
        Update( ChangeKind.Modified );
    }

    /// <summary>
    /// Swaps oldSchedule for newSchedule at index. The old schedule's validation errors are removed
    /// before listeners run, so listeners no longer see those errors.
    /// </summary>
    internal void ReplaceElement( int index, App.Experimentation.WorkSchedule oldSchedule, App.Experimentation.WorkSchedule newSchedule )
    {
      WorkScheduleReplace state = new WorkScheduleReplace();
      state.Previous = oldSchedule;
      state.Index = index;
      state.Replacement = newSchedule;
      UnregisterName( state.Previous.Name, state.Previous );
      RegisterName( state.Replacement.Name, state.Replacement );
      Runtime.GetValidationErrors().Remove( state.Previous );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      RequestUpdate();
      ForEachObject( state.Apply );
    }

    /// <summary>
    /// Works like the schedule insert, but an owned pattern also raises one ElementRemoved for each
    /// of its work periods. For example, a pattern with three periods gives four raises and then a
    /// single Modified update.
    /// </summary>
    internal void RemoveWorkCenterAt( DayPattern2 pattern, int index )
    {
      InsertDayPattern state = new InsertDayPattern();
      state.Index = index;
      state.Item = pattern;
      RegisterName( state.Item.Name, state.Item );
      ForEachObject( state.Apply );
      RequestUpdate();
      if ( state.Item.IsOwnedBy( this ) )
      {
        RaiseElementRemoved( state.Item );
        foreach ( WorkPeriod period in state.Item.WorkPeriods )
          RaiseElementRemoved( period );
        Update( ChangeKind.Modified );
      }
    }

    /// <summary>
    /// Validation errors are removed for the pattern and for each of its work periods. A pattern
    /// with two periods leads to three removals. Modified is raised only when this model owns the
    /// pattern.
    /// </summary>
    internal void DeleteWorkCenter( DayPattern2 pattern )
    {
      DayPatternChange state = new DayPatternChange();
      state.Item = pattern;
      UnregisterName( state.Item.Name, state.Item );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      ForEachObject( state.Apply );
      Runtime.GetValidationErrors().Remove( state.Item );
      foreach ( WorkPeriod period in state.Item.WorkPeriods )
        Runtime.GetValidationErrors().Remove( period );
      if ( state.Item.IsOwnedBy( this ) )
        Update( ChangeKind.Modified );
    }

    /// <summary>
    /// The old pattern's name and its validation errors, including those of each of its periods,
    /// are cleared before listeners are told of the replacement. The objects apply the replacement
    /// last.
    /// </summary>
    internal void ReplaceWorkCenter( int index, DayPattern2 oldPattern, DayPattern2 newPattern )
    {
      DayPatternReplace state = new DayPatternReplace();
      state.Previous = oldPattern;
      state.Index = index;
      state.Replacement = newPattern;
      UnregisterName( state.Previous.Name, state.Previous );
      RegisterName( state.Replacement.Name, state.Replacement );
      Runtime.GetValidationErrors().Remove( state.Previous );
      foreach ( WorkPeriod period in state.Previous.WorkPeriods )
        Runtime.GetValidationErrors().Remove( period );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      RequestUpdate();
      ForEachObject( state.Apply );
    }

    /// <summary>
    /// A work period has no name registry step here. An update is requested in every case, and the
    /// event and Modified update follow only for a period owned by this model.
    /// </summary>
    internal void DeleteWorkPeriod( WorkPeriod period )
    {
      RequestUpdate();
      if ( period.IsOwnedBy( this ) )
      {
        RaiseElementRemoved( period );
        Update( ChangeKind.Modified );
      }
    }

    /// <summary>
    /// Clears the period's validation errors even when another model owns it. Only ownership by
    /// this model marks the model modified.
    /// </summary>
    internal void RemoveWorkPeriod( WorkPeriod period )
    {
      Runtime.GetValidationErrors().Remove( period );
      if ( period.IsOwnedBy( this ) )
        Update( ChangeKind.Modified );
    }

    /// <summary>
    /// Work day exceptions follow the same pair as work periods: request an update, then raise the
    /// event and mark modified only if owned.
    /// </summary>
    internal void DeleteShift( WorkDayException exception )
    {
      RequestUpdate();
      if ( exception.IsOwnedBy( this ) )
      {
        RaiseElementRemoved( exception );
        Update( ChangeKind.Modified );
      }
    }

    internal void RemoveShift( WorkDayException exception )
    {
      Runtime.GetValidationErrors().Remove( exception );
      if ( exception.IsOwnedBy( this ) )
        Update( ChangeKind.Modified );
    }

    /// <summary>
    /// Work period exceptions follow the same two-step pattern. DeleteBreak raises the event, and
    /// RemoveBreak clears validation errors, with the Modified update gated on ownership in both.
    /// </summary>
    internal void DeleteBreak( WorkPeriodException exception )
    {
      RequestUpdate();
      if ( exception.IsOwnedBy( this ) )
      {
        RaiseElementRemoved( exception );
        Update( ChangeKind.Modified );
      }
    }

    internal void RemoveBreak( WorkPeriodException exception )
    {
      Runtime.GetValidationErrors().Remove( exception );
      if ( exception.IsOwnedBy( this ) )
        Update( ChangeKind.Modified );
    }

    /// <summary>
    /// TableSchedule entries use the same insert, remove and replace steps as work schedules. This
    /// includes the ownership gate on ElementRemoved and Modified.
    /// </summary>
    internal void RemoveProcessAt( TableSchedule schedule, int index )
    {
      InsertWorkScheduleEntry state = new InsertWorkScheduleEntry();
      state.Index = index;
      state.Item = schedule;
      RegisterName( state.Item.Name, state.Item );
      ForEachObject( state.Apply );
      RequestUpdate();
      if ( state.Item.IsOwnedBy( this ) )
      {
        RaiseElementRemoved( state.Item );
        Update( ChangeKind.Modified );
      }
    }

    internal void DeleteProcess( TableSchedule schedule )
    {
      WorkScheduleEntryChange state = new WorkScheduleEntryChange();
      state.Item = schedule;
      UnregisterName( state.Item.Name, state.Item );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      ForEachObject( state.Apply );
      Runtime.GetValidationErrors().Remove( state.Item );
      if ( state.Item.IsOwnedBy( this ) )
        Update( ChangeKind.Modified );
    }

    internal void ReplaceProcess( int index, TableSchedule oldSchedule, TableSchedule newSchedule )
    {
      WorkScheduleEntryReplace state = new WorkScheduleEntryReplace();
      state.Previous = oldSchedule;
      state.Index = index;
      state.Replacement = newSchedule;
      UnregisterName( state.Previous.Name, state.Previous );
      RegisterName( state.Replacement.Name, state.Replacement );
      Runtime.GetValidationErrors().Remove( state.Previous );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      RequestUpdate();
      ForEachObject( state.Apply );
    }

    /// <summary>
    /// Unlike the schedule variants, this insert has no ownership check and raises no removed
    /// event. The model is marked modified every time.
    /// </summary>
    internal void RemoveCrewAt( RateTable table, int index )
    {
      InsertRateTable state = new InsertRateTable();
      state.Index = index;
      state.Item = table;
      RegisterName( state.Item.Name, state.Item );
      ForEachObject( state.Apply );
      RequestUpdate();
      Update( ChangeKind.Modified );
    }

    /// <summary>
    /// Unregisters the rate table's name, notifies listeners, applies the change to each object,
    /// and marks the model modified with no ownership check.
    /// </summary>
    internal void DeleteCrew( RateTable table )
    {
      RateTableChange state = new RateTableChange();
      state.Item = table;
      UnregisterName( state.Item.Name, state.Item );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      ForEachObject( state.Apply );
      Update( ChangeKind.Modified );
    }

    /// <summary>
    /// Replaces the rate table at index, moving the registered name from the old table to the new
    /// one before listeners and objects see the change.
    /// </summary>
    internal void ReplaceCrew( int index, RateTable oldTable, RateTable newTable )
    {
      RateTableReplace state = new RateTableReplace();
      state.Previous = oldTable;
      state.Index = index;
      state.Replacement = newTable;
      UnregisterName( state.Previous.Name, state.Previous );
      RegisterName( state.Replacement.Name, state.Replacement );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      RequestUpdate();
      ForEachObject( state.Apply );
    }

    /// <summary>
    /// Neural network models are inserted the same way as rate tables. The name is registered,
    /// objects apply the insert, and Modified is raised unconditionally.
    /// </summary>
    internal void RemoveLaneAt( NeuralNetworkModel network, int index )
    {
      InsertNeuralNetwork state = new InsertNeuralNetwork();
      state.Index = index;
      state.Item = network;
      RegisterName( state.Item.Name, state.Item );
      ForEachObject( state.Apply );
      RequestUpdate();
      Update( ChangeKind.Modified );
    }

    /// <summary>
    /// Besides unregistering and notifying, this also clears the network's validation errors before
    /// marking the model modified.
    /// </summary>
    internal void DeleteLane( NeuralNetworkModel network )
    {
      NeuralNetworkChange state = new NeuralNetworkChange();
      state.Item = network;
      UnregisterName( state.Item.Name, state.Item );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      ForEachObject( state.Apply );
      Runtime.GetValidationErrors().Remove( state.Item );
      Update( ChangeKind.Modified );
    }

    internal void ReplaceLane( int index, NeuralNetworkModel oldNetwork, NeuralNetworkModel newNetwork )
    {
      NeuralNetworkReplace state = new NeuralNetworkReplace();
      state.Previous = oldNetwork;
      state.Index = index;
      state.Replacement = newNetwork;
      UnregisterName( state.Previous.Name, state.Previous );
      RegisterName( state.Replacement.Name, state.Replacement );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      RequestUpdate();
      ForEachObject( state.Apply );
    }

    /// <summary>
    /// AddNew creates the expression function inside the model's collection and returns it. The
    /// insert, remove and replace methods below keep names and objects in step with it.
    /// </summary>
    public ExpressionFunctionItem CreatePath()
    {
      return GetExpressionFunctions().AddNew();
    }

    /// <summary>
    /// Registers the function's name, lets each object apply the insert, then requests an update
    /// and marks the model modified.
    /// </summary>
    internal void RemovePathAt( ExpressionFunctionItem function, int index )
    {
      InsertExpressionFunction state = new InsertExpressionFunction();
      state.Index = index;
      state.Item = function;
      RegisterName( state.Item.Name, state.Item );
      ForEachObject( state.Apply );
      RequestUpdate();
      Update( ChangeKind.Modified );
    }

    /// <summary>
    /// The function's validation errors are removed after the objects have applied the change.
    /// </summary>
    internal void DeletePath( ExpressionFunctionItem function )
    {
      ExpressionFunctionChange state = new ExpressionFunctionChange();
      state.Item = function;
      UnregisterName( state.Item.Name, state.Item );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      ForEachObject( state.Apply );
      Runtime.GetValidationErrors().Remove( state.Item );
      Update( ChangeKind.Modified );
    }

    internal void ReplacePath( int index, ExpressionFunctionItem oldFunction, ExpressionFunctionItem newFunction )
    {
      ExpressionFunctionReplace state = new ExpressionFunctionReplace();
      state.Previous = oldFunction;
      state.Index = index;
      state.Replacement = newFunction;
      UnregisterName( state.Previous.Name, state.Previous );
      RegisterName( state.Replacement.Name, state.Replacement );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      RequestUpdate();
      ForEachObject( state.Apply );
    }

    /// <summary>
    /// Each parameter is built with this model passed to its constructor and appended to the shared
    /// input parameter list. The same instance is returned, so callers can configure it further.
    /// </summary>
    public ExpressionProperty CreateSegment()
    {
      ExpressionProperty parameter = new ExpressionProperty( this );
      GetInputParameters().Add( parameter );
      return parameter;
    }

    public InputDistribution CreateLabel()
    {
      InputDistribution parameter = new InputDistribution( this );
      GetInputParameters().Add( parameter );
      return parameter;
    }

    public TableColumnParameter CreateMarker()
    {
      TableColumnParameter parameter = new TableColumnParameter( this );
      GetInputParameters().Add( parameter );
      return parameter;
    }

    /// <summary>
    /// After the objects apply the insert, a TableColumnParameter also refreshes its column
    /// binding. For other parameter kinds the as cast yields null, and this step is skipped.
    /// </summary>
    internal void RemoveMarkerAt( InputParameter2 parameter, int index )
    {
      InsertInputParameter state = new InsertInputParameter();
      state.Index = index;
      state.Item = parameter;
      RegisterName( state.Item.Name, state.Item );
      ForEachObject( state.Apply );
      TableColumnParameter columnParameter = state.Item as TableColumnParameter;
      if ( columnParameter != null )
        columnParameter.RefreshColumnBinding();
      RequestUpdate();
      Update( ChangeKind.Modified );
    }

    /// <summary>
    /// Like AddElement, this raises the removed notification before listeners run, so notified code
    /// sees the parameter as already gone from the registry.
    /// </summary>
    internal void DeleteMarker( InputParameter2 parameter )
    {
      InputParameterChange state = new InputParameterChange();
      state.Item = parameter;
      UnregisterName( state.Item.Name, state.Item );
      RaiseElementRemovedNotify( state.Item );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      ForEachObject( state.Apply );
      Update( ChangeKind.Modified );
    }

    internal void ReplaceMarker( int index, InputParameter2 oldParameter, InputParameter2 newParameter )
    {
      InputParameterReplace state = new InputParameterReplace();
      state.Previous = oldParameter;
      state.Index = index;
      state.Replacement = newParameter;
      UnregisterName( state.Previous.Name, state.Previous );
      RegisterName( state.Replacement.Name, state.Replacement );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      RequestUpdate();
      ForEachObject( state.Apply );
    }

    /// <summary>
    /// Forwards the configuration, importer and property name to RaiseConfigurationChanged.
    /// </summary>
    internal void ApplyStyle( Configuration2 configuration, ImporterBase importer, string propertyName )
    {
      RaiseConfigurationChanged( configuration, importer, propertyName );
    }

    /// <summary>
    /// Marks the model modified only when the importer's model context is this model. The name
    /// registration and the node-added event happen in every case.
    /// </summary>
    internal void DeleteGroup( DataImporter importer )
    {
      if ( importer.GetModelContext() == this )
        Update( ChangeKind.Modified );
      RegisterName( importer.Name, importer );
      RaiseNodeAdded( importer );
    }

    /// <summary>
    /// Raises node-removed while the importer's name is still registered. It then unregisters the
    /// name and strips the importer's binding from each table in GetTables.
    /// </summary>
    internal void RemoveGroup( DataImporter importer )
    {
      if ( importer.GetModelContext() == this )
        Update( ChangeKind.Modified );
      RaiseNodeRemoved( importer );
      UnregisterName( importer.Name, importer );
      foreach ( Table2 table in GetTables() )
        table.RemoveImportBinding( importer );
    }

    /// <summary>
    /// RenameEntry moves the registry entry from oldName to the importer's current Name. The event
    /// then carries oldName so handlers can match the prior entry.
    /// </summary>
    internal void RenameGroup( DataImporter importer, string oldName )
    {
      if ( importer.GetModelContext() == this )
        Update( ChangeKind.Modified );
      RenameEntry( oldName, importer.Name, importer );
      RaiseNodeNamed( importer, oldName );
    }

    /// <summary>
    /// Registers the exporter's name. The Modified update depends on the exporter belonging to this
    /// model's context.
    /// </summary>
    internal void RemoveSection( GridDataExporter exporter )
    {
      if ( exporter.GetModelContext() == this )
        Update( ChangeKind.Modified );
      RegisterName( exporter.Name, exporter );
    }

    /// <summary>
    /// After unregistering the name, each object from EnumerateIntelligentObjects is told that the
    /// exporter was removed.
    /// </summary>
    internal void DeleteSection( GridDataExporter exporter )
    {
      if ( exporter.GetModelContext() == this )
        Update( ChangeKind.Modified );
      UnregisterName( exporter.Name, exporter );
      foreach ( ITableBindings bindings in EnumerateIntelligentObjects() )
        bindings.NotifyGridDataExporterRemoved( exporter );
    }

    /// <summary>
    /// Moves the exporter's registry entry from oldName to its current Name. Unlike RenameGroup, no
    /// event is raised.
    /// </summary>
    internal void RenameSection( GridDataExporter exporter, string oldName )
    {
      if ( exporter.GetModelContext() == this )
        Update( ChangeKind.Modified );
      RenameEntry( oldName, exporter.Name, exporter );
    }

    /// <summary>
    /// Token definitions use the same insert, remove and replace steps as rate tables, with
    /// Modified raised unconditionally on insert and remove.
    /// </summary>
    internal void RemovePropertyAt( TokenDefinition token, int index )
    {
      InsertTokenDefinition state = new InsertTokenDefinition();
      state.Index = index;
      state.Item = token;
      RegisterName( state.Item.Name, state.Item );
      ForEachObject( state.Apply );
      RequestUpdate();
      Update( ChangeKind.Modified );
    }

    internal void DeleteProperty( TokenDefinition token )
    {
      TokenDefinitionChange state = new TokenDefinitionChange();
      state.Item = token;
      UnregisterName( state.Item.Name, state.Item );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      ForEachObject( state.Apply );
      Update( ChangeKind.Modified );
    }

    internal void ReplaceProperty( int index, TokenDefinition oldToken, TokenDefinition newToken )
    {
      TokenDefinitionReplace state = new TokenDefinitionReplace();
      state.Previous = oldToken;
      state.Index = index;
      state.Replacement = newToken;
      UnregisterName( state.Previous.Name, state.Previous );
      RegisterName( state.Replacement.Name, state.Replacement );
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      RequestUpdate();
      ForEachObject( state.Apply );
    }

    /// <summary>
    /// The state object carries the state variable as State rather than as Item. No name registry
    /// step is involved; listeners and objects are told, then the model is marked modified.
    /// </summary>
    internal void DeleteBinding( StateVariable2 stateVariable )
    {
      StateChange state = new StateChange();
      state.State = stateVariable;
      ProcessListeners( state.Notify, ListenerScope.Derived, true, null, null, ListenerFilter.All );
      ForEachObject( state.Apply );
      Update( ChangeKind.Modified );
    }

    /// <summary>
    /// Requests an update in every case. Modified follows only when states is non-null and its
    /// Model is the given token.
    /// </summary>
    internal void HandleBindingChange( TokenDefinition token, StateCollection states, StateVariable2 stateVariable )
    {
      RequestUpdate();
      if ( states != null && states.Model == token )
        Update( ChangeKind.Modified );
    }

    /// <summary>
    /// The step and index are not read. The call only requests an update and marks the model
    /// modified.
    /// </summary>
    internal void RemoveSignalAt( ScriptedStep step, int index )
    {
      RequestUpdate();
      Update( ChangeKind.Modified );
    }

    internal void DeleteSignal( ScriptedStep step )
    {
      Update( ChangeKind.Modified );
    }

    /// <summary>
    /// After the base removal, a single remaining instance that is ParentElement raises
    /// SelectionChanged. For example, instances [ParentElement, X] with X destroyed leave a count
    /// of 1 and fire the event.
    /// </summary>
    public override void DestroyInstance( ObjectInstance instance )
    {
      base.DestroyInstance( instance );
      if ( GetInstances().Count == 1 && GetInstances()[ 0 ] == ParentElement )
        RaiseDestroyed();
    }

    /// <summary>
    /// Subscribes to SelectionChanged, which RaiseDestroyed fires after DestroyInstance.
    /// </summary>
    public void AddChangedHandler( EventHandler handler )
    {
      SelectionChanged += handler;
    }

    public void RemoveChangedHandler( EventHandler handler )
    {
      SelectionChanged -= handler;
    }

    /// <summary>
    /// The null check makes this a no-op when nothing has subscribed.
    /// </summary>
    private void RaiseDestroyed()
    {
      if ( SelectionChanged != null )
        SelectionChanged( this, EventArgs.Empty );
    }

    /// <summary>
    /// The setter captures the old name before the base setter runs. It copies the Name read back
    /// afterwards, not value, into ParentElement.InstanceName when a parent exists. It then raises
    /// the name-changed event with the old name and records a Renamed update.
    /// </summary>
    public override string Name
    {
      get
      {
        return base.Name;
      }
      set
      {
        string oldName = Name;
        base.Name = value;
        if ( ParentElement != null )
          ParentElement.InstanceName = Name;
        RaiseNameChanged( oldName );
        Update( ChangeKind.Renamed );
      }
    }

    /// <summary>
    /// This overload subscribes to ElementRemoved, which RaiseNameChanged fires with
    /// NameChangedArgs.
    /// </summary>
    public void AddChangedHandler( EventHandler<NameChangedArgs> handler )
    {
      ElementRemoved += handler;
    }

    public void RemoveChangedHandler( EventHandler<NameChangedArgs> handler )
    {
      ElementRemoved -= handler;
    }

    /// <summary>
    /// Overload resolution picks the NameChangedArgs overload of AddChangedHandler, since the
    /// handler has that type.
    /// </summary>
    public void AddNameChanged( EventHandler<NameChangedArgs> handler ) => AddChangedHandler( handler );

    public void RemoveNameChanged( EventHandler<NameChangedArgs> handler ) => RemoveChangedHandler( handler );

    /// <summary>
    /// The args carry this model and the name from before the change.
    /// </summary>
    private void RaiseNameChanged( string oldName )
    {
      if ( ElementRemoved != null )
        ElementRemoved( this, new NameChangedArgs( this, oldName ) );
    }

    /// <summary>
    /// When Name equals DefinitionName under NameComparer, DefaultIdentifier is returned instead of
    /// the base identifier. For example, Name "A" with DefinitionName "A" gives DefaultIdentifier.
    /// </summary>
    public override string ExpressionIdentifier
    {
      get
      {
        if ( NameComparer.NamesEqual( Name, DefinitionName ) )
          return DefaultIdentifier;
        return base.ExpressionIdentifier;
      }
    }

    /// <summary>
    /// Throws before changing anything if either base is null or a root class, or if the runtime
    /// types differ. GetType compares exact types, so a subclass of the same model type is
    /// rejected. The child lists and ParentFacility are switched before the batch, so the Sync
    /// calls run with derived already attached to newBase.
    /// </summary>
    private static void ReparentFacility( FacilityModel derived, FacilityModel newBase )
    {
      FacilityModel oldBase = derived.ParentFacility;
      if ( oldBase == null || oldBase.IsRootClass() )
        throw new InvalidOperationException( "Cannot change the base class of an object deriving from a primary type" );
      if ( newBase == null || newBase.IsRootClass() )
        throw new InvalidOperationException( "Cannot change to a base class deriving from a primary type" );
      if ( derived.GetType() != newBase.GetType() )
        throw new InvalidOperationException( "Cannot update to a base class of a different primary type" );

      // Both base counters are read before MergeFrom, but the derived counter is read after it.
      // For example, with counters 5 and 7 and a derived count of 3 after the merge, the method
      // ends with the bases at 5 and 7 and derived at 4.
      int oldBaseUpdateCount = oldBase.GetUpdateCount();
      int newBaseUpdateCount = newBase.GetUpdateCount();
      derived.MergeFrom( newBase );
      int derivedUpdateCount = derived.GetUpdateCount();
      oldBase.ChildModels.Remove( derived );
      newBase.ChildModels.Add( derived );
      derived.ParentFacility = newBase;
      // The using block disposes the batch before ApplyUpdate runs. Each step gets the same
      // (derived, newBase, oldBase) triple, in this fixed order.
      using ( derived.BeginBatch() )
      {
        TransferElements( derived, newBase, oldBase );
        TransferRelations( derived, newBase, oldBase );
        SyncNodeCollection( derived, newBase, oldBase );
        SyncEdgeCollection( derived, newBase, oldBase );
        SyncPortCollection( derived, newBase, oldBase );
        SyncTokenCollection( derived, newBase, oldBase );
        SyncServerCollection( derived, newBase, oldBase );
        SyncQueueCollection( derived, newBase, oldBase );
        SyncTransporterCollection( derived, newBase, oldBase );
        SyncVehicleCollection( derived, newBase, oldBase );
        SyncResourceCollection( derived, newBase, oldBase );
        SyncCrewCollection( derived, newBase, oldBase );
        SyncSchedulerCollection( derived, newBase, oldBase );
        SyncGroupCollection( derived, newBase, oldBase );
        SyncSubmodelCollection( derived, newBase, oldBase );
        SyncConnectorCollection( derived, newBase, oldBase );
        SyncFlowCollection( derived, newBase, oldBase );
        SyncStationCollection( derived, newBase, oldBase );
        SyncProcessCollection( derived, newBase, oldBase );
        SyncRouteCollection( derived, newBase, oldBase );
        SyncSensorCollection( derived, newBase, oldBase );
        ResolveUnboundReferences( derived, newBase, oldBase );
      }
      derived.ApplyUpdate( false );
      derived.SetUpdateCount( derivedUpdateCount + 1 );
      // EndUpdate runs on both bases, and then their counters are set back to the values read at
      // the start, so the net count change on the bases is undone.
      oldBase.EndUpdate();
      newBase.EndUpdate();
      oldBase.SetUpdateCount( oldBaseUpdateCount );
      newBase.SetUpdateCount( newBaseUpdateCount );
      derived.OnStateChanged( oldBase, newBase );
    }

    /// <summary>
    /// Hands the property groups of oldBase and newBase to ListSynchronizer, matching by name. The
    /// editor's Insert, Move, Remove and Replace callbacks act with derived as Owner.
    /// </summary>
    private static void TransferElements( FacilityModel derived, FacilityModel newBase, FacilityModel oldBase )
    {
      ElementListEditor editor = new ElementListEditor();
      editor.Owner = derived;
      global::Resources.ListSynchronizer.Synchronize<PropertyGroup, List<PropertyGroup>>( oldBase.GetPropertyDefinitions().GetGroups(), newBase.GetPropertyDefinitions().GetGroups(), DelegateCache.Instance.CountObjects, DelegateCache.Instance.GetItemAt, editor.Insert, editor.Move, DelegateCache.Instance.CompareByName, editor.Remove, editor.Replace, DelegateCache.Instance.NoOpSort );
    }

    /// <summary>
    /// The factory is called for this model first and then, through registrar.Apply, for each
    /// object ForEachObject visits. Every result goes into the same list.
    /// </summary>
    private void TrackDisposable( List<IDisposable> disposables, Func<FacilityModel, IDisposable> factory )
    {
      DisposableRegistrar registrar = new DisposableRegistrar();
      registrar.Disposables = disposables;
      registrar.Factory = factory;
      registrar.Disposables.Add( registrar.Factory( this ) );
      ForEachObject( registrar.Apply );
    }

    /// <summary>
    /// Packs every disposable gathered by TrackDisposable into one DisposableGroup, so a single
    /// using covers them all.
    /// </summary>
    private IDisposable CollectNamedMembers( Func<FacilityModel, IDisposable> factory )
    {
      List<IDisposable> disposables = new List<IDisposable>();
      TrackDisposable( disposables, factory );
      return new DisposableGroup( disposables.ToArray() );
    }

    /// <summary>
    /// The scopes nest: the disposables from CollectNamedMembers are opened first, then
    /// InstanceUpdateScope snapshots instance values. The definition sync runs inside both, and the
    /// instance values are restored before the outer group is disposed.
    /// </summary>
    private static void TransferRelations( FacilityModel derived, FacilityModel newBase, FacilityModel oldBase )
    {
      ProcessListEditor editor = new ProcessListEditor();
      editor.Target = derived;
      editor.Destination = newBase;
      editor.Source = oldBase;
      using ( editor.Target.CollectNamedMembers( DelegateCache.Instance.GetDisposableB ) )
      {
        using ( new InstanceUpdateScope( editor.Source, editor.Destination, editor.Target.AllAssociatedInstancesOfThisPropertyBagList.Cast<AttachedObjectType>() ) )
        {
          global::Resources.ListSynchronizer.Synchronize<PropertyDefinition, PropertyDefinitionSet>( editor.Source.GetPropertyDefinitions(), editor.Destination.GetPropertyDefinitions(), DelegateCache.Instance.CountDefinitions, DelegateCache.Instance.DefinitionAt, editor.Insert, editor.Move, DelegateCache.Instance.CompareByTypeName, editor.Remove, editor.Replace, DelegateCache.Instance.NoOpDefinitions );
        }
      }
    }
  }

  /// <summary>
  /// Keeps the values of a derived model's instances while the model's definitions are matched
  /// from its old base to its new one: each instance's values are taken by property name when the
  /// scope opens and given back to the same-named properties of the rows they have when it closes.
  /// </summary>
  internal sealed class InstanceUpdateScope : IDisposable
  {
    /// <summary>
    /// Each entry pairs an instance with the object SaveValueTexts returned for it. That object is
    /// passed back to RestoreValueTexts without being inspected.
    /// </summary>
    private readonly List<Tuple<AttachedObjectType, object>> saved = new List<Tuple<AttachedObjectType, object>>();

    /// <summary>
    /// The snapshot is taken here, so the scope must be created before any definitions change. The
    /// instances are enumerated once, and only those present at this moment are restored.
    /// </summary>
    public InstanceUpdateScope( FacilityModel oldBase, FacilityModel newBase, IEnumerable<AttachedObjectType> instances )
    {
      foreach ( AttachedObjectType instance in instances )
        saved.Add( Tuple.Create( instance, instance.propertyGroup.SaveValueTexts() ) );
    }

    /// <summary>
    /// Restores the entries in the order they were saved, then clears the list, so a second Dispose
    /// restores nothing.
    /// </summary>
    public void Dispose()
    {
      foreach ( Tuple<AttachedObjectType, object> entry in saved )
        entry.Item1.propertyGroup.RestoreValueTexts( entry.Item2 );
      saved.Clear();
    }
  }
}
