/*
 * A name/value pair tied to a PendingOperation, shown in a property grid as two editable rows,
 * written to and read from XML, and exposed through IProperty. Changing the value notifies the
 * operation's owner through Update, but changing the name does not. The name row's choices come
 * from the operation's allowed names. ReadXmlElement obtains a new pair from the operation's
 * AddNew, then fills it from the reader.
 */
using System;
using System.Linq;
using System.Xml;
using Dorvetec;
using GalteZa;
using App.Facility;
using App.Model;
using AddInContexts;
using Parsing;
using PropertyGrid;

namespace ValueProviders
{
	class NameValueProperty : IGridObject, IProperty
	{		
		/// <summary>
		/// Supplies the allowed names for the grid and the owner to notify on value changes; it may
		/// be null, which the PropertyValue setter checks before notifying.
		/// </summary>
		PendingOperation pendingOperation;

		private string propertyName = string.Empty;
		private string propertyValue = string.Empty;


		public NameValueProperty(PendingOperation operation)
		{
			pendingOperation = operation;
		}

		public string GetPropertyName()
		{
			return propertyName;
		}

		public void SetPropertyName(string s)
		{
			propertyName = s;			
		}


		public string PropertyValue
		{
			get { return propertyValue; }
			set
			{
				propertyValue = value;
				// Both links must be present, because the operation or its owner may be absent,
				// for example while the pair is still being built.
				if (pendingOperation != null && pendingOperation.Owner != null)
				{
					pendingOperation.Owner.Update(FacilityModel.ChangeKind.glt);
				}
			}
		}


		public string GetGridObjectClassName()
		{
			return string.Empty;
		}


		public string GetGridObjectDescription()
		{
			return null;
		}


		public string GetGridObjectInstanceName()
		{
			return GetPropertyName();
		}

		string[] GetNameOptions()
		{
			return pendingOperation.GetAllowedNames().ToArray();
		}

		public GridItemList GetGridPropertyItemList(GridItemList Items, PropertyGridContext PropInfo)
		{
			PropertyGridItem category = Items.AddCategory(ResourceStrings.DE());

			// The name row uses an edit list backed by GetNameChoices. Both rows edit through
			// delegates, so a grid edit of the value runs the PropertyValue setter and its owner
			// notification.
			Items.Add(new PropertyGridItem(ResourceStrings.Qs(), category, GetPropertyName(), string.Empty, PropertyGridFeel.editlist, ResourceStrings.QS(), new GridPropertyBase<string>(GetNameValue, SetNameValue, null, GetNameChoices, null, null, null, null, null)));
			Items.Add(new PropertyGridItem(ResourceStrings.Qt(), category, PropertyValue, string.Empty, PropertyGridFeel.edit, ResourceStrings.QT(), new GridPropertyBase<string>(GetValue, SetValue, null, null, null, null, null, null, null)));

			return Items;
		}


		internal void WriteXml(XmlWriter writer, String elementName)
		{
			writer.WriteStartElement(elementName);
			XmlHelper.B(writer, "Name", GetPropertyName());
			XmlHelper.B(writer, "Value", PropertyValue);
			writer.WriteEndElement();
		}


		internal bool ReadXml(XmlReader reader, String elementName)
		{
			// The Name and Value children go through the same setters as the grid, so reading a
			// value also notifies the owner.
			return XmlHelper.A(reader, elementName, delegate(XmlReader reader2)
			{
				XmlHelper.A(reader, "Name", delegate(string s) { SetPropertyName(s); });
				XmlHelper.A(reader, "Value", delegate(string s) { PropertyValue = s; });
			}, null);
		}

		/// <summary>
		/// Reads nothing and returns null unless the reader is positioned on an element named
		/// elementName.
		/// </summary>
		internal static NameValueProperty ReadXmlElement(XmlReader reader, String elementName, PendingOperation elements)
		{
			if (reader.Name == elementName)
			{
				NameValueProperty element = elements.AddNew() as NameValueProperty;
				element.ReadXml(reader, elementName);
				// Turns a missing Value into an empty string; this assignment notifies the owner a
				// second time.
				if (element.PropertyValue == null)
				{
					element.PropertyValue = string.Empty;
				}
				return element;
			}
			return null;
		}

		#region IProperty Members

		string IProperty.Name
		{
			get { return GetPropertyName(); }
		}

		string IProperty.Value
		{
			get { return PropertyValue; }
			set { PropertyValue = value; }
		}

		IUnitBase IProperty.Unit
		{
			get { return null; }
		}

		#endregion


		public override string ToString()
		{
			// Null parts print as empty: a name of "Prop" with a null value gives "Name: 'Prop',
			// Value: ''".
			return String.Format("Name: '{0}', Value: '{1}'", GetPropertyName() == null ? string.Empty : GetPropertyName(), PropertyValue == null ? string.Empty : PropertyValue);
		}


		/// <summary>
		/// Uses case-sensitive ordinal string equality; other must not be null.
		/// </summary>
		public Boolean IsEquivalentTo(NameValueProperty other)
		{
			return
				GetPropertyName() == other.GetPropertyName() &&
				PropertyValue == other.PropertyValue;
		}

		/// <summary>
		/// Whether this value is one of the given property's: its name, before any '.' part, is the
		/// property's name ("Prop", "Prop.Units"), as PendingOperation.Apply hands values to a row.
		/// </summary>
		public bool BelongsTo(PropertyInstance property)
		{
			// A null name is compared as an empty string.
			return Csv.NameComparer.a((GetPropertyName() ?? string.Empty).Split('.')[0], property.Name);
		}

		#region Delegate Methods

		/// <summary>
		/// These wrappers are the getters, setters and choice source handed to the grid rows.
		/// </summary>
		string GetNameValue()
		{
			return GetPropertyName();
		}

		void SetNameValue(string value)
		{
			this.SetPropertyName(value);
		}

		string[] GetNameChoices()
		{
			return GetNameOptions();
		}

		string GetValue()
		{
			return PropertyValue;
		}

		void SetValue(string value)
		{
			PropertyValue = value;
		}

		#endregion Delegate Methods
	}
}
