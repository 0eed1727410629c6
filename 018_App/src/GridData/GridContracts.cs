/*
 * Declares the contracts behind a property grid. Grid objects give a class name, description,
 * instance name and their item list. Property items read, write and validate a value and describe
 * how it is shown. Collections of grid objects add, insert, remove and swap rows and raise events
 * for those changes. Further interfaces cover provider, exporter and importer collections, named
 * object creation, file dialogs, XML schemas and visibility rules, with constants for row change
 * kinds and value column names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GalteZa.Extensions;

namespace GridData
{
    /// <summary>
    /// Items are reached by position through the indexer, bounded by Count, or by Guid through
    /// GetGridDataProviderFor.
    /// </summary>
    internal interface IGridDataProviderCollection
    {
        int Count { get; }

        IGridDataProvider this[int index] { get; }

        IGridDataProvider GetGridDataProviderFor(Guid id);
    }

    internal static class GridValueColumnNames
    {
        public const string PlanValueColumn = "_PlanValue";
        public const string InteractiveValueColumn = "_InteractiveValue";
    }

    public interface IGridObject
    {
        string GetGridObjectClassName();

        string GetGridObjectDescription();

        string GetGridObjectInstanceName();

        /// <summary>
        /// Receives an item collection and returns one, so an implementation can add to the items
        /// it was given or hand back a different collection.
        /// </summary>
        Notifications.GridItemCollection GetGridPropertyItemList(Notifications.GridItemCollection items, Outflow.PropertyDefinition propertyBagDefinition);
    }

    internal interface IOwnedByProperty
    {
        bool IsOwnedBy(Outflow.PropertyDefinition propertyDefinition);
    }

    internal interface IDataTableEvents
    {
        event EventHandler SchemaChanged;

        event EventHandler RowsCleared;
    }

    public interface IGridPropertyItem
    {
        void SetProperty(object value);

        object GetProperty();

        /// <summary>
        /// errorText is by ref, so a validator can return a message along with its bool.
        /// </summary>
        bool ValidateProperty(object value, ref string errorText);

        bool HasValidator();

        Type ValueType { get; }

        bool IsVisible();

        bool IsEnabled();

        void SetEnabled(bool enabled);

        Color GetColor();

        int ImageIndex();

        string[] DisplayedValuesNeeded();

        string ErrorText { get; }

        IGridObjectCollection GetChildren();
    }

    internal interface IGridPropertyItemListProvider
    {
        Notifications.GridItemCollection GetGridPropertyItemList(Notifications.GridItemCollection items, Outflow.PropertyDefinition propertyBagDefinition);
    }

    internal interface INamedObjectCreator
    {
        string CreationType { get; }

        string CreateObjectForProperty(string initialName);

        string NextName { get; }

        object ObjectReferenced { get; }

        /// <summary>
        /// Returns the removed object as a plain object, which RestoreObjectForProperty accepts
        /// back with a name.
        /// </summary>
        object RemoveObjectForProperty(string name);

        string RestoreObjectForProperty(string initialName, object removedObject);

        bool CanCreate { get; }

        Q.ElementDefinitionBase ValidatingDefinition { get; }
    }

    internal interface IRestorableProperty
    {
        /// <summary>
        /// Takes a state object and returns one, the same pattern as Insert and Remove on
        /// IGridObjectCollection.
        /// </summary>
        object SetRestorableProperty(object value, object state);
    }

    internal interface IFileDialogProperty
    {
        GridFileDialogType Type { get; }

        string InitialDirectory { get; }

        string Filter { get; }
    }

    internal interface IXmlSchemaProvider
    {
        hx GetXmlAndTargetXsd();
    }

    /// <summary>
    /// Generic form of the ref errorText pattern used by IGridPropertyItem.ValidateProperty, with
    /// the value typed as T instead of object.
    /// </summary>
    public delegate bool ValidatePropertyHandler<T>(T value, ref string errorText);

    public interface IGridDataExporterCollection
    {
        int Count { get; }

        IGridDataExporterDefinition this[int index] { get; }

        IGridDataExporterDefinition GetGridDataExporterFor(Guid id);
    }

    public interface IGridDataImporterCollection
    {
        int Count { get; }

        IGridDataImporterDefinition this[int index] { get; }

        IGridDataImporterDefinition GetGridDataImporterFor(Guid id);
    }

    internal interface IReselectEvents
    {
        event Action<IGridObject> Reselect;
    }

    public interface IGridItemPropertyProvider
    {
        Notifications.GridItem GetGridItemProperties(Outflow.Or property);

        void AlternateGetGridItemProperties(Outflow.Or property, Notifications.GridItemCollection items);

        string[] GetListValues();
    }

    public interface IGridObjectCollection : IEnumerable<IGridObject>
    {
        IGridObject AddNew();

        /// <summary>
        /// Insert and Remove each take a state object and return an object, so a caller can keep
        /// what comes back for a later call.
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

        /// <summary>
        /// RowInserted, RowRemoved and RowsSwapped each carry their own event argument type,
        /// matching Insert, Remove and Swap above.
        /// </summary>
        event EventHandler<hQ> RowInserted;

        event EventHandler<hq> RowRemoved;

        event EventHandler<hR> RowsSwapped;
    }

    /// <summary>
    /// RowNone is -1, which keeps it apart from the non-negative kinds RowUnchanged 0, RowAdded 1
    /// and RowRemoved 2.
    /// </summary>
    internal static class GridRowChangeKinds
    {
        public const int RowNone = -1;
        public const int RowUnchanged = 0;
        public const int RowAdded = 1;
        public const int RowRemoved = 2;
    }

    internal interface ISubordinatePropertyGridObjects
    {
        IGridObject[] SubordinatePropertyGridObjects { get; }
    }

    internal interface IDefaultValueChecker
    {
        bool IsDefaultValue(Outflow.Or property);
    }

    internal interface IReferencedObjects
    {
        IEnumerable<IGridObject> ReferencedObjects { get; }
    }

    /// <summary>
    /// OpenFile is value 0, so a field of this type never set reads as OpenFile.
    /// </summary>
    internal enum GridFileDialogType
    {
        OpenFile,
        SaveFile,
        SelectFolder
    }

    internal interface IGridVisibilityRule
    {
        bool IsRuleSatisfied();
    }

    public enum GridDisplayMode
    {
        Default,
        Compact,
        Detailed
    }
}
