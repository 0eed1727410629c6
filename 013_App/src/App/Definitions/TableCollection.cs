/*
 * Keeps a model's tables as a bindable list and keeps the owning FacilityModel in step with each
 * insert, removal and replacement, renumbering the run index of owned tables after each change.
 * Name lookups go through a dictionary of TableGroup values that is rebuilt on demand and marked
 * stale by any list change or table rename. Import and export orders combine an ordering by
 * foreign-key parents with optional name sequences, and those sequences are saved and loaded with
 * the Tables XML element. Change notices from the model are passed back to bound views as
 * ItemChanged events.
 */
using App.Facility;
using App.Memory;
using App.Properties;
using App.ResourceLocations;
using App.Tables;
using AddInContexts;
using AddInRegistry;
using Csv;
using Parsing;
using GalteZa;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using PropertyDefinition = App.Model.PropertyDefinition;
using PropertyInstance = App.Model.PropertyInstance;
using StateVariable2 = App.Model.StateVariable2;
using TableRow = App.Model.TableRow;

namespace App.Definitions;

internal class TableCollection : BindingList<Table2>, ITables, INamedMutableDorvetecCollection<ITable>
{
	/// <summary>
	/// Immutable holder for the tables that share one name: a lone table sits in table with tables
	/// null, and two or more sit in tables with table null. Default (Empty) has both null.
	/// </summary>
	public struct TableGroup
	{
		private readonly Table2 table;

		private readonly Table2[] tables;

		public static readonly TableGroup Empty = default(TableGroup);

		private TableGroup(Table2 table, Table2[] tables)
		{
			this.table = table;
			this.tables = tables;
		}

		public TableGroup WithTable(Table2 added)
		{
			// Each add returns a new value, so a caller must store the result back, as
			// RebuildNameIndex does. Growth goes from empty to one table, to an array of two, then
			// to a copied array one longer.
			if (table == null && tables == null)
			{
				return new TableGroup(added, null);
			}
			if (table != null && tables == null)
			{
				return new TableGroup(null, new Table2[2] { table, added });
			}
			if (tables != null)
			{
				Table2[] array = new Table2[tables.Length + 1];
				System.Array.Copy(tables, array, tables.Length);
				array[^1] = added;
				return new TableGroup(null, array);
			}
			throw new System.InvalidOperationException();
		}

		public Table2 GetLast()
		{
			// With a lone table, first and last are the same table. Otherwise the array is in
			// insertion order, so GetLast gives the table added most recently.
			if (table != null)
			{
				return table;
			}
			if (tables != null)
			{
				return tables[^1];
			}
			return null;
		}

		public Table2 GetFirst()
		{
			if (table != null)
			{
				return table;
			}
			if (tables != null)
			{
				return tables[0];
			}
			return null;
		}

		public Table2 FindOwnedTable(FacilityModel owner)
		{
			// Returns the first table in insertion order whose Parent is the given owner, or null
			// when none matches or the group is empty.
			if (table?.Parent == owner)
			{
				return table;
			}
			if (tables != null)
			{
				Table2[] candidates = tables;
				foreach (Table2 candidate in candidates)
				{
					if (candidate.Parent == owner)
					{
						return candidate;
					}
				}
			}
			return null;
		}

		/// <summary>FindOwnedTable, as the expression compiler resolves a table name for a model.</summary>
		public Table2 Resolve(FacilityModel owner) => FindOwnedTable(owner);
	}

	private FacilityModel owner;

	/// <summary>
	/// Cleared by any list change or table rename, and set again only inside RebuildNameIndex under
	/// nameIndexLock.
	/// </summary>
	private bool nameIndexValid;

	private IEnumerable<string> importSequence;

	private IEnumerable<string> exportSequence;

	private const string TablesElementName = "Tables";

	private readonly object nameIndexLock = new object();

	/// <summary>
	/// Lookups in this dictionary use NameComparer's equality, not ordinal string equality.
	/// </summary>
	private readonly Dictionary<string, TableGroup> tablesByName = new Dictionary<string, TableGroup>((IEqualityComparer<string>)NameComparer.Get());

	private bool automaticBoundTableImporting = true;

	/// <summary>
	/// A HashSet, so registering the same Guid twice keeps a single entry.
	/// </summary>
	private readonly HashSet<Guid> registeredGuids = new HashSet<Guid>();

	[Obfuscation(Exclude = true)]
	public bool EnableAutomaticBoundTableImporting
	{
		get
		{
			return automaticBoundTableImporting;
		}
		set
		{
			automaticBoundTableImporting = value;
			// Every assignment notifies the owner, even when the value does not change, and
			// ReadXml sets this property while loading.
			owner.Update(FacilityModel.ChangeKind.glR);
		}
	}

	public TableCollection(FacilityModel owner)
	{
		this.owner = owner;
	}

	private FacilityModel Owner
	{
		get
		{
			return owner;
		}
	}

	public Table2 CreateSequenceTable()
	{
		Table2 table = CreateTable(owner.GetUniqueName("SequenceTable"));
		table.GetScopeContext().G((PropertyDefinition)new SequenceDestinationDefinition("Sequence"));
		return table;
	}

	public Table2 NewOutputTable()
	{
		return CreateTable(owner.GetUniqueName("OutputTable"), isInput: false);
	}

	protected override object AddNewCore()
	{
		return CreateTable(owner.GetUniqueName("Table"));
	}

	private Table2 CreateTable(string name, bool isInput = true)
	{
		Table2 table = new Table2(name, owner, isInput);
		Add(table);
		return table;
	}

	internal void RenumberTables()
	{
		// The counter advances for every table, owned or not, so owned tables get their list
		// position as run index, with gaps. Example: [A owned, B not, C owned] gives A 0 and C 2.
		int num = 0;
		foreach (Table2 item in this)
		{
			if (item.IsOwnedBy(owner))
			{
				item.SetRunIndex(num);
			}
			num++;
		}
	}

	private void OnTableNameChanged(object sender, EventArgs e)
	{
		nameIndexValid = false;
	}

	protected override void InsertItem(int index, Table2 table)
	{
		if (table != null)
		{
			// The rename handler is attached before the base insert, so a later rename marks the
			// name index stale.
			table.AddNameChanged(OnTableNameChanged);
		}
		base.InsertItem(index, table);
		// Only a table with no parent yet is initialised with this list's index and owner. A table
		// that already has a parent keeps its existing run setup.
		if (table?.HasParent() == false)
		{
			table.InitializeRun(index, owner);
		}
		owner.ReorderTable(table, index);
		RenumberTables();
	}

	protected override void RemoveItem(int index)
	{
		// The table is read before the base removal, because afterwards the index points at the
		// next table.
		Table2 table = base[index];
		if (table != null)
		{
			table.RemoveNameChanged(OnTableNameChanged);
		}
		base.RemoveItem(index);
		table?.PrepareForRun();
		owner.DuplicateTable(table);
		RenumberTables();
	}

	public void SetTable(int index, Table2 table)
	{
		Table2 previous = base[index];
		if (previous != table)
		{
			// The assignment raises an ItemChanged event, which OnListChanged handles with the new
			// table at this index. Renumbering runs even when the same table was assigned.
			base[index] = table;
			owner.SwapTables(index, previous, table);
		}
		RenumberTables();
	}

	protected override void OnListChanged(ListChangedEventArgs e)
	{
		if (e.ListChangedType == ListChangedType.ItemChanged)
		{
			// base[e.NewIndex] is the table now at that position, which after SetTable is the new
			// table.
			Table2 table = base[e.NewIndex];
			if (table != null)
			{
				owner.DeleteTable(table);
			}
		}
		nameIndexValid = false;
		base.OnListChanged(e);
	}

	private void EnsureNameIndex()
	{
		// This check runs outside the lock, and RebuildNameIndex checks again inside it, so
		// concurrent callers rebuild the index only once.
		if (!nameIndexValid)
		{
			RebuildNameIndex();
		}
	}

	private void RebuildNameIndex()
	{
		lock (nameIndexLock)
		{
			if (!nameIndexValid)
			{
				tablesByName.Clear();
				foreach (Table2 item in this)
				{
					// Items are visited in list order, so each group keeps the tables with that
					// name in list order.
					TableGroup value = default(TableGroup);
					tablesByName.TryGetValue(item.Name, out value);
					value = value.WithTable(item);
					tablesByName[item.Name] = value;
				}
				nameIndexValid = true;
			}
		}
	}

	public Table2 FindTable(string name)
	{
		if (name == null)
		{
			return null;
		}
		EnsureNameIndex();
		if (tablesByName.TryGetValue(name, out var value))
		{
			// With duplicate names this returns the table latest in list order. Example: two
			// tables named T at positions 1 and 4 yield the one at 4. The string indexer instead
			// returns the first match.
			return value.GetLast();
		}
		return null;
	}

	public TableGroup FindTableGroup(string name)
	{
		if (name == null)
		{
			return TableGroup.Empty;
		}
		EnsureNameIndex();
		if (tablesByName.TryGetValue(name, out var value))
		{
			return value;
		}
		return TableGroup.Empty;
	}

	public RefSetCache BuildRunSpace(string name)
	{
		// A new cache is built on each call, and every table is given the chance to add to it for
		// the name.
		RefSetCache cache = new RefSetCache(null, null);
		foreach (Table2 item in base.Items)
		{
			item.NotifyTableNameMatch(name, cache);
		}
		return cache;
	}

	public RefSetCache BuildRunSpaceWithModel(string name, SimulationRun modelRunSpace, ObjectRunSpace tableOwnerRunSpace)
	{
		RefSetCache cache = new RefSetCache(modelRunSpace, null);
		foreach (Table2 item in base.Items)
		{
			item.NotifyFirstTableMatch(name, cache, tableOwnerRunSpace);
		}
		return cache;
	}

	public IEnumerable<string> GetImportSequence()
	{
		return importSequence;
	}

	public void SetImportSequence(IEnumerable<string> value)
	{
		importSequence = value;
	}

	public IEnumerable<string> GetExportSequence()
	{
		return exportSequence;
	}

	public void SetExportSequence(IEnumerable<string> value)
	{
		exportSequence = value;
	}

	public static Table2[] OrderTablesBySequence(IEnumerable<Table2> tables, IEnumerable<string> tableImportExportSequence)
	{
		// Only parents that are themselves in the given tables count as dependencies, so foreign
		// keys to tables outside the set are ignored.
		HashSet<Table2> tableSet = new HashSet<Table2>(tables);
		Table2[] array = SequenceHelper.a(tables, (Table2 table) => from parent in table.GetScopeContext().GetForeignKeys().Select((ForeignKeyProperty property) => property.ParentTable)
			where parent != null && tableSet.Contains(parent)
			select parent).ToArray();
		if (tableImportExportSequence != null)
		{
			// Tables named in the sequence come first, in sequence position, and the rest follow
			// in the order SequenceHelper.a produced. Example: sequence B;A over A, B, C gives B,
			// A, C. Names in the sequence that match no table are ignored.
			array = array.Where((Table2 table) => !tableImportExportSequence.Contains(table.Name)).ToArray();
			List<Table2> list = (from table in tables.Where((Table2 table) => tableImportExportSequence.Contains(table.Name))
				orderby tableImportExportSequence.ToList().IndexOf(table.Name)
				select table).ToList();
			list.AddRange(array.ToList());
			return list.ToArray();
		}
		return array;
	}

	public Table2[] GetImportOrderedTables()
	{
		return OrderTablesBySequence(this.OfType<Table2>(), GetImportSequence());
	}

	public Table2[] GetExportOrderedTables()
	{
		return OrderTablesBySequence(this.OfType<Table2>(), GetExportSequence());
	}

	/// <summary>FindTableGroup, as the expression compiler looks a table name up.</summary>
	public TableGroup Lookup(string name) => FindTableGroup(name);

	public Table2 Find(string name) => FindTable(name);

	public Table2 FindByName(string name) => FindTable(name);

	public Table2 GetTableByName(string name) => FindTable(name);

	public IEnumerable<Table2> GetAll() => this;

	public Table2 CreateNew() => AddNew();

	public Table2 CreateNext() => NewOutputTable();

	public void ReplaceAt(int index, Table2 table) => SetTable(index, table);

	public IEnumerable<string> GetImportTables() => GetImportSequence();

	public IEnumerable<string> GetExportTables() => GetExportSequence();

	public Table2[] ToExportArray() => GetExportOrderedTables();

	public void RegisterGuid(Guid id)
	{
		registeredGuids.Add(id);
	}

	public bool ContainsGuid(Guid id)
	{
		return registeredGuids.Contains(id);
	}

	/// <summary>
	/// Returns true as soon as one table keeps values between runs, and false for an empty list.
	/// </summary>
	public bool HasPendingTables()
	{
		foreach (Table2 item in this)
		{
			if (item.KeepsValuesBetweenRuns())
			{
				return true;
			}
		}
		return false;
	}

	internal void WriteXml(XmlWriter writer, XmlWriteContext context)
	{
		// An empty list writes no Tables element, so the importing flag and both sequences are not
		// saved when there are no tables.
		if (Count <= 0)
		{
			return;
		}
		writer.WriteStartElement(TablesElementName);
		if (!EnableAutomaticBoundTableImporting)
		{
			XmlHelper.a(writer, "AutomaticallyImportBoundTables", "False");
		}
		if (GetImportSequence() != null)
		{
			// Names are joined with ';' to match the Split(';') in ReadXml. A name containing ';'
			// would come back as two names.
			XmlHelper.B(writer, "TableImportSequence", string.Join(";", GetImportSequence().Select((string name) => name)));
		}
		if (GetExportSequence() != null)
		{
			XmlHelper.B(writer, "TableExportSequence", string.Join(";", GetExportSequence().Select((string name) => name)));
		}
		// Only tables owned by this model are written. Tables from other parents are left out.
		foreach (Table2 item in this)
		{
			if (item.IsOwnedBy(owner))
			{
				item.WriteXml(writer, context);
			}
		}
		writer.WriteEndElement();
	}

	public bool ReadXml(XmlReader reader, LoadContext context)
	{
		return XmlHelper.A(reader, TablesElementName, delegate(XmlReader settingsReader)
		{
			// Assigning through the property, not the field, also sends the owner its update
			// notice during loading.
			XmlHelper.A(settingsReader, "AutomaticallyImportBoundTables", delegate(bool value)
			{
				EnableAutomaticBoundTableImporting = value;
			});
			XmlHelper.A(settingsReader, "TableImportSequence", delegate(string value)
			{
				SetImportSequence(value.Split(';').ToArray());
			});
			XmlHelper.A(settingsReader, "TableExportSequence", delegate(string value)
			{
				SetExportSequence(value.Split(';').ToArray());
			});
		}, delegate(XmlReader elementReader)
		{
			// List-change events on Owner.Elements3 are paused while tables load. The callback
			// given to UpdateLock restores the earlier setting and resets bindings once, only if
			// the element count changed and events are raised again.
			int originalCount = Owner.Elements3.Count;
			bool wasRaisingEvents = Owner.Elements3.RaiseListChangedEvents;
			Owner.Elements3.RaiseListChangedEvents = false;
			UpdateLock.UpdateScope scope = new UpdateLock(delegate
			{
				Owner.Elements3.RaiseListChangedEvents = wasRaisingEvents;
				if (Owner.Elements3.Count != originalCount && Owner.Elements3.RaiseListChangedEvents)
				{
					Owner.Elements3.ResetBindings();
				}
			}).b();
			// All three scopes are returned together in one DisposableGroup.
			IDisposable[] items = new IDisposable[3]
			{
				Owner.BeginBulkUpdate(),
				scope,
				Owner.BeginBatch()
			};
			return new DisposableGroup(items);
		}, delegate(XmlReader tableReader)
		{
			if (XmlHelper.A(reader, context, (XmlReader innerReader, LoadContext innerContext) => Table2.ReadTable(innerReader, innerContext, owner) != null, false))
			{
				return true;
			}
			return Table2.ReadTable(reader, context, owner) != null;
		}, (XmlHelper.ElementEnder)null);
	}

	public ITable CreateOutputTable(string name)
	{
		// A blank or whitespace name falls back to a generated unique name. Otherwise the name
		// must pass NameValidator and must not match an existing table under NameComparer.
		if (string.IsNullOrWhiteSpace(name))
		{
			return NewOutputTable();
		}
		string error = null;
		if (!NameValidator.TryValidateName(name, ref error))
		{
			throw new ArgumentException(error, "name");
		}
		if (this[name] != null)
		{
			throw new ArgumentException(string.Format(ResourceStrings.nV(), "name"));
		}
		return CreateTable(name, isInput: false);
	}

	ITable IDorvetecCollection<ITable>.this[int index]
	{
		get
		{
			return base[index];
		}
	}

	public ITable this[string name]
	{
		get
		{
			// Unlike FindTable, this lookup throws on a null or empty name and scans the list
			// directly, returning the first match.
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			if (name.Length == 0)
			{
				throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
			}
			foreach (Table2 item in this)
			{
				if (NameComparer.a(item.Name, name))
				{
					return item;
				}
			}
			return null;
		}
	}

	IEnumerator<ITable> IEnumerable<ITable>.GetEnumerator()
	{
		return new CastEnumerator<Table2, ITable>(base.Items);
	}

	public ITable Create(string name)
	{
		// Validation follows CreateOutputTable, but the table is created as an input table.
		if (string.IsNullOrWhiteSpace(name))
		{
			return Create();
		}
		string error = null;
		if (!NameValidator.TryValidateName(name, ref error))
		{
			throw new ArgumentException(error, "name");
		}
		if (this[name] != null)
		{
			throw new ArgumentException(string.Format(ResourceStrings.nV(), "name"));
		}
		return CreateTable(name);
	}

	public ITable Create()
	{
		// This calls AddNewCore directly, so a table with a generated name is added through
		// CreateTable.
		return AddNewCore() as ITable;
	}

	public bool Remove(ITable element)
	{
		if (element == null)
		{
			throw new ArgumentNullException();
		}
		// Only Table2 instances can be in this list, so any other ITable implementation is
		// rejected.
		Table2 table = element as Table2;
		if (table == null)
		{
			throw new InvalidOperationException();
		}
		return base.Remove(table);
	}

	public void RemoveRange(int index, int count)
	{
		if (index < 0)
		{
			throw new ArgumentOutOfRangeException("index");
		}
		if (count < 0)
		{
			throw new ArgumentOutOfRangeException("count");
		}
		// Example: Count 6, index 4, count 3 gives 7 > 6 and throws. Index 2, count 3 passes.
		if (index + count > Count)
		{
			throw new ArgumentException("index and count do not denote a valid range within the collection");
		}
		// Each removal shifts later tables down, so removing at the same index count times takes
		// out positions index through index+count-1. Each removal also goes through RemoveItem.
		for (int i = 0; i < count; i++)
		{
			RemoveAt(index);
		}
	}

	// The model tells the table lists that follow it (its listeners' and other models') of each
	// change to its tables. A list that already holds the change is left as it is.

	/// <summary>A table that left the model leaves this list too.</summary>
	public void Detach(Table2 table)
	{
		// A table that is not in this list gives -1 and is skipped, so a repeated notice does
		// nothing.
		int index = IndexOf(table);
		if (index >= 0)
		{
			RemoveAt(index);
		}
	}

	/// <summary>The table at the index is swapped for the new one where this list still holds the old one there.</summary>
	public void Replace(int index, Table2 oldTable, Table2 newTable)
	{
		// The index and the old table must both match, so a list that was already updated, or has
		// a different layout, is left as it is.
		if (index >= 0 && index < Count && base[index] == oldTable)
		{
			SetTable(index, newTable);
		}
	}

	/// <summary>A column was inserted into the table.</summary>
	public void Refresh(Table2 table) => RaiseTableChanged(table);

	public void AddColumn(Table2 table, PropertyDefinition column) => RaiseTableChanged(table);

	public void RemoveColumn(Table2 table, PropertyDefinition column) => RaiseTableChanged(table);

	/// <summary>A state column was added to or removed from the table that holds it.</summary>
	public void AddState(StateVariable2 state) => RaiseStateTableChanged(state);

	public void RemoveState(StateVariable2 state) => RaiseStateTableChanged(state);

	/// <summary>A row's key value of the table changed.</summary>
	public void Move(Table2 table, TableRow row, PropertyInstance value) => RaiseTableChanged(table);

	private void RaiseStateTableChanged(StateVariable2 state)
	{
		// One ItemChanged event is raised for each table whose state list contains the state, so a
		// state held by several tables notifies each of them.
		for (int i = 0; i < Count; i++)
		{
			Table2 table = base[i];
			if (table != null && table.GetScopeContext().GetStates().Contains(state))
			{
				base.OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, i));
			}
		}
	}

	/// <summary>
	/// Views bound to this list are told the table's item changed. The base raise is called
	/// directly, so the model's own item-changed handling in OnListChanged does not run again.
	/// </summary>
	private void RaiseTableChanged(Table2 table)
	{
		int index = IndexOf(table);
		if (index >= 0)
		{
			base.OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
		}
	}
}
