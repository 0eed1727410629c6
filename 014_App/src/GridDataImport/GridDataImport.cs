/*
 * Declares the contracts behind a property grid and its data import and export. Grid objects
 * supply a class name, description, instance name and property item list, while property
 * descriptors get, set, validate and enable a single value. Grid collections add, insert, remove
 * and swap rows and raise row events. Importer, exporter and provider registries can be indexed by
 * position or looked up by Guid. An object creator pairs create, remove and restore calls around a
 * state object.
 */
using PropertyGrid;
using AgentStatistics;
using System;
using System.Collections.Generic;
using Bindings2;
using EntityBehaviors;
using ModelContexts;
using GalteZa.Extensions;
using ElementContext = App.Model.PropertyGridContext;
using PropertyItemList = PropertyGrid.GridItemList;

namespace GridDataImport
{
    /// <summary>
    /// Count together with the int indexer allows positional iteration, while
    /// GetGridDataExporterFor looks an exporter up by Guid instead.
    /// </summary>
    public interface IGridExporters
    {
        int Count { get; }
        IGridDataExporterDefinition this[int index] { get; }
        IGridDataExporterDefinition GetGridDataExporterFor(Guid id);
    }

    public interface IGridImporters
    {
        int Count { get; }
        IGridDataImporterDefinition this[int index] { get; }
        IGridDataImporterDefinition GetGridDataImporterFor(Guid id);
    }

    internal interface IReselectNotifier
    {
        event Action<IGridObject> Reselect;
    }

    internal interface IGridItemSource
    {
        PropertyGridItem GetGridItemProperties(PropertyTarget target);
        void AlternateGetGridItemProperties(PropertyTarget target, PropertyItemList items);
        string[] GetListValues();
    }

    internal interface IGridCollection : IEnumerable<IGridObject>
    {
        IGridObject AddNew();
        /// <summary>
        /// Insert and Remove both take and return an object state, so a caller can keep what one
        /// call returns and pass it to a later one; its contents are left to the implementation.
        /// </summary>
        object Insert(int index, IGridObject item, object state);
        object Remove(IGridObject item, object state);
        void Swap(int firstIndex, int secondIndex);
        int Count { get; }
        string CollectionNameFormat { get; }
        event EventHandler CollectionNameChanged;
        IGridObject this[int index] { get; }
        void FinishEdits();
        bool CanAdd { get; }
        bool CanRemove { get; }
        object KeyObject { get; }
        event EventHandler Deleted;
        event EventHandler<RowInsertedEventArgs> RowInserted;
        event EventHandler<RowRemovedEventArgs> RowRemoved;
        event EventHandler<RowsSwappedEventArgs> RowsSwapped;
    }

    /// <summary>
    /// NoRowIndex is -1, below the first valid index 0, so it can mark the absence of a row in an
    /// int.
    /// </summary>
    internal static class GridRowIndexes
    {
        public const int NoRowIndex = -1;
        public const int FirstRowIndex = 0;
        public const int SecondRowIndex = 1;
        public const int ThirdRowIndex = 2;
    }

    internal interface ISubordinateGridProvider
    {
        IGridObject[] SubordinatePropertyGridObjects { get; }
    }

    internal interface IDefaultValueChecker
    {
        bool IsDefaultValue(PropertyTarget target);
    }

    internal interface IReferenceSource
    {
        IEnumerable<IGridObject> ReferencedObjects { get; }
    }

    internal enum ExpansionMode
    {
        None = 0,
        Default = 1,
        Custom = 2,
    }

    internal interface IRefreshable
    {
        bool Refresh();
    }

    public enum ColumnAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    internal interface IRowResolver
    {
        ErrorDetail GetRowDefinition();
    }

    public enum SelectionScope
    {
        NoSelection = 0,
        SingleSelection = 1,
        MultipleSelection = 2,
    }

    internal interface IGridDataProviders
    {
        int Count { get; }
        IGridDataProvider this[int index] { get; }
        IGridDataProvider GetGridDataProviderFor(Guid id);
    }

    internal static class ValueColumnNames
    {
        /// <summary>
        /// Two column names, one for the plan side and one for the interactive side.
        /// </summary>
        public const string PlanValueColumn = "_PlanValue";
        public const string InteractiveValueColumn = "_InteractiveValue";
    }

    internal interface IGridObject
    {
        string GetGridObjectClassName();
        string GetGridObjectDescription();
        string GetGridObjectInstanceName();
        /// <summary>
        /// This takes an item list and returns one, so an implementation can fill the list it was
        /// given or return a different one.
        /// </summary>
        PropertyItemList GetGridPropertyItemList(PropertyItemList items, ElementContext propertyBagDefinition);
    }

    internal interface IOwnershipChecker
    {
        bool IsOwnedBy(ElementContext owner);
    }

    internal interface IGridTableEvents
    {
        event EventHandler SchemaChanged;
        event EventHandler RowsCleared;
    }

    internal interface IGridPropertyDescriptor
    {
        void SetProperty(object value);
        object GetProperty();
        /// <summary>
        /// The error text comes back through a ref string, so a caller passes in a variable and
        /// reads it after the call.
        /// </summary>
        bool ValidateProperty(object value, ref string error);
        bool HasValidator();
        Type ValueType { get; }
        bool IsVisible();
        bool IsEnabled();
        void SetEnabled(bool enabled);
        System.Drawing.Color GetColor();
        int ImageIndex();
        string[] DisplayedValuesNeeded();
        string ErrorText { get; }
        /// <summary>
        /// Children come back as an IGridCollection, so a property can hold its own rows, which
        /// raise that collection's row events.
        /// </summary>
        IGridCollection GetChildren();
    }

    internal interface IGridItemListProvider
    {
        PropertyItemList GetGridPropertyItemList(PropertyItemList items, ElementContext propertyBagDefinition);
    }

    internal interface IObjectCreator
    {
        string CreationType { get; }
        /// <summary>
        /// RemoveObjectForProperty returns an object that RestoreObjectForProperty takes back as
        /// state, together with a name.
        /// </summary>
        string CreateObjectForProperty(string initialName);
        string NextName { get; }
        object ObjectReferenced { get; }
        object RemoveObjectForProperty(string name);
        string RestoreObjectForProperty(string initialName, object state);
        bool CanCreate { get; }
        ModelContext ValidatingDefinition { get; }
    }

    /// <summary>
    /// Like IGridCollection.Insert and Remove, this setter takes and returns an object state.
    /// </summary>
    internal interface IRestorableProperty
    {
        object SetRestorableProperty(object value, object state);
    }

    internal interface IFileDialogOptions
    {
        ExpansionMode Type { get; }
        string InitialDirectory { get; }
        string Filter { get; }
    }

    internal interface IXmlSchemaProvider
    {
        XmlSchemaInfo GetXmlAndTargetXsd();
    }

    /// <summary>
    /// Generic form of the bool-plus-ref-string validation shape used by
    /// IGridPropertyDescriptor.ValidateProperty, typed to T.
    /// </summary>
    public delegate bool PropertyValidator<T>(T value, ref string error);

    public struct ReferenceValue
    {
        public string ReferenceName;
        public ColumnAlignment ReferenceKind;
    }

    internal interface IReferenceRequirements
    {
        bool CanReferenceParent { get; }
        ReferenceValue[] ReferenceValuesNeeded();
    }

    public enum GridVisibility
    {
        Hidden = 0,
        Visible = 1,
    }
}
