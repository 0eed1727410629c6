using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using App.Facility;
using App.Model;
using Csv;

namespace ValueProviders
{
	/// <summary>
	/// A list of initial property values, each a name ("Prop" or "Group.Prop") with a value in
	/// text, as the property grid edits them and as properties load and apply them.
	/// </summary>
	class PendingOperation : BindingList<NameValueProperty>, GalteZa.IElementReferenceInitialValuesCollection, PropertyGrid.IObjectCollection
	{
		/// <summary>
		/// A name whose value differs from its default.
		/// </summary>
		internal readonly struct Difference
		{
			private readonly string name;
			private readonly string actualValue;
			private readonly string defaultValue;

			public Difference(string name, string actualValue, string defaultValue)
			{
				this.name = name;
				this.actualValue = actualValue;
				this.defaultValue = defaultValue;
			}

			public string GetName() => name;

			public string GetActualValue() => actualValue;

			public string GetDefaultValue() => defaultValue;
		}

		private readonly FacilityModel owner;
		/// <summary>
		/// Whether every value is taken, not only those that differ from their defaults.
		/// </summary>
		private readonly bool includeAll;
		private readonly Func<PropertyDefinitionSet> nameSource;
		private readonly Func<string> ownerName;

		/// <summary>
		/// Raised when the property that holds the values is removed, so views bound to them close.
		/// </summary>
		public event EventHandler Removed;

		public PendingOperation() : this(null, false, null, null)
		{
		}

		/// <summary>
		/// The name source gives the property definitions whose names may be picked; the owner name
		/// is that of the property holding the values, when a property holds them.
		/// </summary>
		public PendingOperation(FacilityModel owner, bool includeAll, Func<PropertyDefinitionSet> nameSource, Func<string> ownerName)
		{
			this.owner = owner;
			this.includeAll = includeAll;
			this.nameSource = nameSource;
			this.ownerName = ownerName;
		}

		/// <summary>
		/// The model that is told when a value changes; null for a list nobody edits.
		/// </summary>
		public FacilityModel Owner
		{
			get { return owner; }
		}

		/// <summary>
		/// The holding property was renamed: bound views read the values again.
		/// </summary>
		public void NotifyRenamed()
		{
			ResetBindings();
			CollectionNameChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The holding property was removed.
		/// </summary>
		public void NotifyRemoved()
		{
			Removed?.Invoke(this, EventArgs.Empty);
		}

		protected override object AddNewCore()
		{
			NameValueProperty item = new NameValueProperty(this);
			Add(item);
			return item;
		}

		/// <summary>
		/// The values, in list order.
		/// </summary>
		public IEnumerable<NameValueProperty> GetValues()
		{
			return Items;
		}

		/// <summary>
		/// The grid's name of a row: the holding property's name with the row number.
		/// </summary>
		public string CollectionNameFormat
		{
			get { return ownerName != null ? ownerName() + " - {0}" : "{0}"; }
		}

		/// <summary>
		/// Raised when the holding property was renamed (NotifyRenamed).
		/// </summary>
		public event EventHandler CollectionNameChanged;

		public event EventHandler<PropertyGrid.RowInsertedArgs> RowInserted;

		public event EventHandler<PropertyGrid.RowRemovedArgs> RowRemoved;

		public event EventHandler<PropertyGrid.RowsSwappedArgs> RowsSwapped;

		event EventHandler PropertyGrid.IObjectCollection.Deleted
		{
			add { Removed += value; }
			remove { Removed -= value; }
		}

		public bool CanAdd
		{
			get { return AllowNew; }
		}

		public bool CanRemove
		{
			get { return AllowRemove; }
		}

		public object KeyObject
		{
			get { return this; }
		}

		PropertyGrid.IGridObject PropertyGrid.IObjectCollection.this[int index]
		{
			get { return this[index]; }
		}

		PropertyGrid.IGridObject PropertyGrid.IObjectCollection.AddNew()
		{
			NameValueProperty item = (NameValueProperty)AddNew();
			RowInserted?.Invoke(this, new PropertyGrid.RowInsertedArgs(item, Count - 1));
			return item;
		}

		public object Insert(int index, PropertyGrid.IGridObject item, object restoreHandle)
		{
			Insert(index, (NameValueProperty)item);
			RowInserted?.Invoke(this, new PropertyGrid.RowInsertedArgs(item, index));
			return null;
		}

		public object Remove(PropertyGrid.IGridObject item, object restoreHandle)
		{
			Remove((NameValueProperty)item);
			RowRemoved?.Invoke(this, new PropertyGrid.RowRemovedArgs(item));
			return null;
		}

		public void Swap(int first, int second)
		{
			NameValueProperty item = this[first];
			this[first] = this[second];
			this[second] = item;
			RowsSwapped?.Invoke(this, new PropertyGrid.RowsSwappedArgs(first, second));
		}

		public void FinishEdits()
		{
			EndNew(Count - 1);
		}

		IEnumerator<PropertyGrid.IGridObject> IEnumerable<PropertyGrid.IGridObject>.GetEnumerator()
		{
			return Items.Cast<PropertyGrid.IGridObject>().GetEnumerator();
		}

		/// <summary>
		/// Writes the values as an element of the list name holding one element of the item name each.
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer, string listName, string itemName)
		{
			writer.WriteStartElement(listName);
			foreach (NameValueProperty item in Items)
				item.WriteXml(writer, itemName);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Adds the values of the list element the reader is on; false when it is on another element.
		/// </summary>
		public bool ReadXml(System.Xml.XmlReader reader, string listName, string itemName)
		{
			return Parsing.XmlHelper.A(reader, listName, null, child => NameValueProperty.ReadXmlElement(child, itemName, this) != null);
		}

		/// <summary>
		/// Removes all values.
		/// </summary>
		public void ClearValues()
		{
			Clear();
		}

		/// <summary>
		/// The names a value may be given.
		/// </summary>
		public IEnumerable<string> GetAllowedNames()
		{
			if (nameSource == null)
			{
				return Enumerable.Empty<string>();
			}
			PropertyDefinitionSet definitions = nameSource();
			if (definitions == null)
			{
				return Enumerable.Empty<string>();
			}
			return definitions.Select<PropertyDefinition, string>(definition => definition.Name);
		}

		/// <summary>
		/// Lays the given values over this list: a value whose name is already here replaces that
		/// value's text; any other is added.
		/// </summary>
		public void MergeValues(NameValueProperty[] values)
		{
			foreach (NameValueProperty value in values)
			{
				NameValueProperty existing = Items.FirstOrDefault(item => NameComparer.a(item.GetPropertyName(), value.GetPropertyName()));
				if (existing != null)
				{
					existing.PropertyValue = value.PropertyValue;
				}
				else
				{
					NameValueProperty copy = new NameValueProperty(this);
					copy.SetPropertyName(value.GetPropertyName());
					copy.PropertyValue = value.PropertyValue;
					Add(copy);
				}
			}
		}

		/// <summary>
		/// The text of the value with the given name; null when the list holds none by that name.
		/// </summary>
		public string GetValueText(string name)
		{
			return Items.FirstOrDefault(item => NameComparer.a(item.GetPropertyName(), name))?.PropertyValue;
		}

		/// <summary>
		/// The text of the given property's value with the given name ("Name.Units", as
		/// PropertyInstance.AddInitialValue names it); null when the list holds none.
		/// </summary>
		public string GetValue(PropertyInstance property, TableRow row, string name)
		{
			return GetValueText(property.Name + "." + name);
		}

		/// <summary>
		/// Adds one value under the given name.
		/// </summary>
		public void Add(string name, string value)
		{
			NameValueProperty item = new NameValueProperty(this);
			item.SetPropertyName(name);
			item.PropertyValue = value;
			Add(item);
		}

		/// <summary>
		/// Lays the other list's values over this one, as MergeValues(values) does.
		/// </summary>
		public void AddValues(PendingOperation other)
		{
			if (other != null)
			{
				MergeValues(other.GetValues().ToArray());
			}
		}

		/// <summary>
		/// The values of the list, as one array.
		/// </summary>
		public NameValueProperty[] GetValue()
		{
			return Items.ToArray();
		}

		/// <summary>
		/// Lays the given values over this list, as MergeValues(values) does.
		/// </summary>
		public void SetValue(NameValueProperty[] values)
		{
			MergeValues(values);
		}

		/// <summary>
		/// The first value of this list that the defaults lack or hold with other text; null when
		/// every value matches its default.
		/// </summary>
		public Difference? Compare(PendingOperation defaults)
		{
			foreach (NameValueProperty item in Items)
			{
				NameValueProperty match = defaults?.Items.FirstOrDefault(value => NameComparer.a(value.GetPropertyName(), item.GetPropertyName()));
				if (match == null || !string.Equals(match.PropertyValue, item.PropertyValue, StringComparison.Ordinal))
				{
					return new Difference(item.GetPropertyName(), item.PropertyValue, match?.PropertyValue);
				}
			}
			return null;
		}

		/// <summary>
		/// True when the other list holds the same names with the same values, in the same order.
		/// </summary>
		public bool HasSameValues(PendingOperation other)
		{
			if (other == null || other.Count != Count)
			{
				return false;
			}
			for (int i = 0; i < Count; i++)
			{
				if (!NameComparer.a(this[i].GetPropertyName(), other[i].GetPropertyName())
					|| !string.Equals(this[i].PropertyValue, other[i].PropertyValue, StringComparison.Ordinal))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Applies each named value to the property of the row its name starts with ("Prop",
		/// "Prop.Units", "Prop.Sub"); values with a blank name or a name no property of the row has
		/// are skipped. The row's properties are at the top, so no parent prefix is passed.
		/// </summary>
		public void Apply(TableRow row, TableRow.ApplyMode mode)
		{
			foreach (NameValueProperty item in Items.Where(value => !string.IsNullOrWhiteSpace(value.GetPropertyName())).ToArray())
			{
				string propertyName = item.GetPropertyName().Split('.')[0];
				PropertyInstance property = row[propertyName];
				if (property != null)
				{
					property.ApplyInitialPropertyValue(item, null, mode);
				}
			}
		}
	}
}
