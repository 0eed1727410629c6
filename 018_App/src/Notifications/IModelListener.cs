/*
 * Contracts for keeping model references current. A reference provider lists the named references
 * it needs; a model listener is told when its referenced object, or a part of its parent object,
 * changes; and a listener source enumerates listeners. Most parent-change methods carry the
 * changed item with a ChangeScope, and CollectReferencedObjects reports each referenced object to
 * an IObjectReferenceListener. The file also declares a property string source and a
 * simulation-end listener.
 */
using System;
using System.Collections.Generic;

namespace Notifications
{
    /// <summary>
    /// Mutable pair of a reference name and its GridDisplayMode object.
    /// </summary>
    public struct ReferenceEntry
    {
        public string ReferenceName;
        public GridData.GridDisplayMode ReferenceObject;
    }

    internal interface IReferenceProvider
    {
        bool CanReferenceParent { get; }
        /// <summary>
        /// Returns an array of entries, each pairing a name with its object.
        /// </summary>
        ReferenceEntry[] ReferenceValuesNeeded();
    }

    /// <summary>
    /// Refresh takes one of these two values.
    /// </summary>
    public enum RefreshKind
    {
        Partial,
        Full
    }

    internal interface IModelListener
    {
        /// <summary>
        /// The object directly referenced by this listener has changed.  If forceRefresh is Full, all dependent
        /// references need to be updated as well.  If the reference does not use this object, than an update
        /// of the references is not needed.
        /// </summary>
        void Refresh(RefreshKind forceRefresh);
        /// <summary>
        /// Each parent-change method passes the changed item together with a ChangeScope for the
        /// change.
        /// </summary>
        void UpdateForParentObjectPropertyChange(Outflow.BaseProperty pPropertiesChanged, ChangeScope pChange);
        void UpdateForParentObjectStateChange(o.EnabledPropertyDefinition pStatesChanged, ChangeScope pChange);
        void UpdateForParentObjectEventChange(global::App.FunctionBases.EventDefinition pEventsChanged, ChangeScope pChange);
        void UpdateForParentObjectMemberElementChange(Q.ElementBase pGroupedPropertyReferencesChanged, ChangeScope pChange);
        void UpdateForParentObjectListChange(ParameterGrid.qn pListReferencesChanged, ChangeScope pChange);
        /// <summary>
        /// Also passes the tuple that changed within the referenced list.
        /// </summary>
        void UpdateForParentObjectListTupleChange(ParameterGrid.qn pListReferencesChanged, Outflow.OS pTupleChanged, ChangeScope pChange);
        void UpdateForParentObjectTableChange(Rules.RO pTableReferenceChanged, ChangeScope pChange);
        /// <summary>
        /// Passes both the table reference and the column that changed.
        /// </summary>
        void UpdateForParentObjectTableColumnChange(Rules.RO pTableReferenceChanged, Outflow.BaseProperty pColumnChanged, ChangeScope pChange);
        /// <summary>
        /// Passes the table reference, the changed key definition and its column reference.
        /// </summary>
        void UpdateForParentObjectTableKeyChange(Rules.RO pTableReferenceChanged, Outflow.OS pKeyDefinitionChanged, global::App.Model.PropertyInstance pColumnReferenceChanged, ChangeScope pChange);
        void UpdateForParentObjectWorkScheduleChange(Grids.mf pWorkScheduleChanged, ChangeScope pChange);
        void UpdateForParentObjectDayPatternChange(Grids.mI pDayPatternChanged, ChangeScope pChange);
        void UpdateForParentObjectChangeoverMatrixChange(App.Providers.nO pChangeoverMatrix, ChangeScope pChange);
        void UpdateForParentObjectLookupTableChange(Grids.ma pLookupTableChanged, ChangeScope pChange);
        void UpdateForParentObjectRateTableChange(Grids.mE pRateTableChanged, ChangeScope pChange);
        void UpdateForParentObjectNeuralNetworkModelChange(ResourceSeizing.NQ pNeuralNetworkModelChanged, ChangeScope pChange);
        void UpdateForParentObjectTokenDefinitionChange(U.TokenReferenceType pTokenDefinitionChanged, ChangeScope pChange);
        void UpdateForParentObjectTransferPointChange(ParameterGrid.qD pTransferPointChanged, ChangeScope pChange);
        void UpdateForParentObjectExpressionFunctionChange(App.Providers.nX pExpressionFunctionChanged, ChangeScope pChange);
        void UpdateForParentObjectInputParameterChange(Outflow.OE pInputParameterChanged, ChangeScope pChange);
        /// <summary>
        /// Unlike the other update methods, this takes no ChangeScope, only the duplicated function
        /// name.
        /// </summary>
        void UpdateForParentElementFunctionHasDuplicateName(string pFunctionName);
        void UpdateForParentObjectLibraryDefinitionChange(App.Processing.FacilityModel pLibraryDefinitionChanged, ChangeScope pChange);
        /// <summary>
        /// Each referenced FacilityModel is reported through the given listener's ObjectReferenced.
        /// </summary>
        void CollectReferencedObjects(IObjectReferenceListener pReferenceObjects);
    }

    internal interface IListenerSource
    {
        IEnumerable<IModelListener> Listeners { get; }
    }

    public interface IPropertyStringSource
    {
        string PropertyStringValue { get; }
    }

    internal interface ISimulationEndListener
    {
        /// <summary>
        /// Receives the end time and the results, and returns a bool.
        /// </summary>
        bool NotifySimulationEnded(DateTime pEndTime, LibraryServices.Ld pResults);
    }
}
