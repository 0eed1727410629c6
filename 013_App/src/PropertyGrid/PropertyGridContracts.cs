using System;
using System.Collections.Generic;
using GalteZa.Extensions;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Model;
using App.Properties;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using ValueProviders;
using WorkSchedule = App.Experimentation.WorkSchedule;

namespace PropertyGrid
{
	/// <summary>
	/// One method per kind of parent-object change, each told whether it was Added, Changed or
	/// Removed; the duplicate-name and reference-collection calls carry no ChangeKind. Adding a
	/// member forces every implementer to add it too.
	/// </summary>
	internal interface IParentObjectListener
	{
		void Refresh(ReferenceKind kind);
		void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeKind change);
		void UpdateForParentObjectStateChange(StateVariable2 state, ChangeKind change);
		void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeKind change);
		void UpdateForParentObjectMemberElementChange(Element element, ChangeKind change);
		void UpdateForParentObjectListChange(ListDefinition list, ChangeKind change);
		void UpdateForParentObjectListTupleChange(ListDefinition list, TableRow row, ChangeKind change);
		void UpdateForParentObjectTableChange(Table2 table, ChangeKind change);
		void UpdateForParentObjectTableColumnChange(Table2 table, PropertyDefinition column, ChangeKind change);
		void UpdateForParentObjectTableKeyChange(Table2 table, TableRow row, PropertyInstance key, ChangeKind change);
		void UpdateForParentObjectWorkScheduleChange(WorkSchedule schedule, ChangeKind change);
		void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeKind change);
		void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix2 matrix, ChangeKind change);
		void UpdateForParentObjectLookupTableChange(UserFunctionTable lookupTable, ChangeKind change);
		void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeKind change);
		void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel model, ChangeKind change);
		void UpdateForParentObjectTokenDefinitionChange(TokenDefinition token, ChangeKind change);
		void UpdateForParentObjectTransferPointChange(ExternalNode node, ChangeKind change);
		void UpdateForParentObjectExpressionFunctionChange(ExpressionFunctionItem function, ChangeKind change);
		void UpdateForParentObjectInputParameterChange(InputParameter2 parameter, ChangeKind change);
		void UpdateForParentElementFunctionHasDuplicateName(string name);
		void UpdateForParentObjectLibraryDefinitionChange(FacilityModel library, ChangeKind change);
		void CollectReferencedObjects(IReferenceCollector collector);
	}

	internal interface IListenerSource
	{
		IEnumerable<IParentObjectListener> Listeners { get; }
	}

	internal interface IStateTracker
	{
		int GetPreviousStateValue();
		int GetCurrentStateValue();
		string GetPreviousStateName();
		string GetCurrentStateName();
		event EventHandler StateChanged;
	}

	internal interface ITableExporter
	{
		List<GridDataExporter.ColumnInfo> GetExportColumns(TableExportReason reason);
		IEnumerable<object> GetRows(TableExportReason reason);
		string GetString(int column, object row, int index, TableExportReason reason);
		object GetNativeObject(int column, object row, int index, TableExportReason reason);
	}

	internal interface IDefaultsLoader
	{
		void LoadDefaultsFromInstance(AttachedObjectType instance);
		object UpdateDefaultsFromInstance(AttachedObjectType instance, object defaults);
	}

	/// <summary>
	/// How a location is set: Standard (the default) or one of the other modes. Every mode other
	/// than Standard counts as a move that owners of the moved node hear of, and takes the second
	/// of two linked coordinates.
	/// </summary>
	internal enum ValueMode
	{
		Standard = 0,
		Alternate = 1,
		/// <summary>A move made by the user placing or dragging an object (short name Cmy).</summary>
		Cmy = Alternate,
		/// <summary>An attached object turned with the element it is attached to.</summary>
		Propagated = 2,
		/// <summary>A node shifted by the offset of the object it is attached to.</summary>
		NodeOffset = 3,
		/// <summary>An attached object shifted by the offset of the object it is attached to.</summary>
		ObjectOffset = 4,
	}

	internal interface IReselectNotifier
	{
		/// <summary>
		/// Action&lt;IGridObject&gt; rather than EventHandler, so handlers receive only the object,
		/// with no sender or event args.
		/// </summary>
		event Action<IGridObject> Reselect;
	}

	internal interface IGridItemProvider
	{
		PropertyGridItem GetGridItemProperties(PropertyDefinitionSet definitions);
		void AlternateGetGridItemProperties(PropertyDefinitionSet definitions, GridItemList items);
		string[] GetListValues();
	}

	/// <summary>
	/// Plain int constants, not an enum, so any int is accepted where these are used. Invalid is
	/// -1, below Empty (0), so a check like kind &gt;= Single excludes both.
	/// </summary>
	internal static class SelectionKind
	{
		public const int Invalid = -1;
		public const int Empty = 0;
		public const int Single = 1;
		public const int Multiple = 2;
	}

	internal interface ISubordinateObjects
	{
		IGridObject[] SubordinatePropertyGridObjects { get; }
	}

	internal interface IDefaultValueCheck
	{
		bool IsDefaultValue(PropertyDefinitionSet definitions);
	}

	internal interface IReferenceSource
	{
		IEnumerable<IGridObject> ReferencedObjects { get; }
	}

	internal enum ReferenceRole
	{
		Primary = 0,
		Secondary = 1,
		Tertiary = 2,
	}

	internal interface IFlagSource
	{
		bool Flag { get; }
	}

	/// <summary>
	/// Values rise with severity (None 0, Warning 1, Error 2), so the larger of two states is the
	/// worse one.
	/// </summary>
	internal enum EditState
	{
		None = 0,
		Warning = 1,
		Error = 2,
		/// <summary>A property reference named with its owner's qualifier ("Owner.Name"); the menu offers its last part.</summary>
		Qualified = 3,
	}

	internal interface IPropertyProvider
	{
		PropertyInstance GetProperty2();
	}

	/// <summary>
	/// Added is 0, so an unset ChangeKind field or default(ChangeKind) reads as Added, not as no
	/// change.
	/// </summary>
	internal enum ChangeKind
	{
		Added = 0,
		Changed = 1,
		Removed = 2,
		Renamed = 3,
		// The names listeners test a sent kind under.
		Modified = Changed,
		updated = Changed,
		Deleted = Removed,
		DELETED = Removed,
		Remove = Removed,
		RemovedProject = Removed,
		DayPatternDeleted = Removed,
		DayPatternRename = Renamed,
		TableRenamed = Renamed,
		ColumnRenamed = Renamed,
		transferNodeTypeChanged = 4,
		Any = 5,
		Item = 6,
		Model = 7,
		Cleared = 8,
		FocusOut = 9,
		OnControlReturn = 10,
		Val = 11,
		Erd = 12,
		CmE = 13,
		Cmd = 14,
		CmD = 15,
		CmI = 16,
		Cmi = 17,
		CmB = 18,
		CgB = 19,
		vkl = 20,
		// An element taken off the object it was attached to, not removed from the model.
		Detached = 21,
	}

	internal interface IReferenceCollector
	{
		void ObjectReferenced(FacilityModel model);
	}

	internal interface IListRestorer
	{
		object RestoreHandleForListRemoving(ListDefinition list);
		void ListRestored(ListDefinition list, object restoreHandle);
		object RestoreHandleForListItemRemoving(ListDefinition list, TableRow row);
		void ListItemRestored(ListDefinition list, int index, TableRow row, object restoreHandle);
	}

	internal enum LoadState
	{
		SingleSelect = 0,
		MultiSelect = 1,
		RangeSelect = 2,
		/// <summary>A table import ran to its end (or had nothing to import).</summary>
		Completed = 3,
		/// <summary>A table import was cancelled; the rows the table holds are kept.</summary>
		Cancelled = 4,
		/// <summary>A table import ended by an exception.</summary>
		Failed = 5,
		Cmr = Completed,
		CmS = Cancelled,
		Cms = Failed,
		Loaded = Completed,
		// The other ways a camera watches an element (IControllerSession.Watch; Failed looks ahead
		// of it along its heading): from behind along its heading, tilted down (Ready), panned over it
		// at the same height (Unset), turned to look at it (Pending).
		Ready = 6,
		Unset = 7,
		Pending = 8,
	}

	/// <summary>
	/// Numbering starts at 1, so default(ExportLevel) is 0, which names no member; an uninitialised
	/// field holds no valid level.
	/// </summary>
	internal enum ExportLevel
	{
		Compact = 1,
		Detailed = 2,
		Full = 3,
	}

	internal interface IErrorTracker
	{
		void UpdateErrors();
		/// <summary>
		/// Only an IDisposable comes back, so Dispose is the caller's sole way to close the load
		/// transaction; a using block keeps that on exceptions.
		/// </summary>
		IDisposable LoadTransaction();
		void NotifyOtherContextBound(IErrorTracker other);
	}

	internal interface INamedIndex
	{
		string Name { get; }
		int Index { get; }
	}
}
