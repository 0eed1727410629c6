/*
 * Holds one recorded change of a property's default value: the version, the property name and the
 * old default as text. It also holds two PropertyDefinition references that are set only through
 * their public setters and are never written to XML. Instances are stored as a
 * PropertyDefaultValueChange element with Version, PropertyName and OldDefaultValue children.
 */
using System;
using System.Globalization;
using System.Xml;
using App.Model;
using Parsing;

namespace Constraints
{
	internal class PropertyDefaultValueChange
	{
		private int version;
		private string propertyName;
		private string oldDefaultValue;

		private PropertyDefinition property;
		private PropertyDefinition relatedProperty;

		private const string XmlElementName = "PropertyDefaultValueChange";

		/// <summary>
		/// Used by FromXml; the fields stay at their defaults until ReadXmlContent fills them.
		/// </summary>
		public PropertyDefaultValueChange()
		{
		}

		public PropertyDefaultValueChange(int version, string prop, string oldValue)
		{
			SetVersion(version);
			SetPropertyName(prop);
			SetOldDefaultValue(oldValue);
		}

		public int GetVersion()
		{
			return version;
		}

		private void SetVersion(int value)
		{
			version = value;
		}

		public string GetPropertyName()
		{
			return propertyName;
		}

		private void SetPropertyName(string value)
		{
			propertyName = value;
		}

		public string GetOldDefaultValue()
		{
			return oldDefaultValue;
		}

		private void SetOldDefaultValue(string value)
		{
			oldDefaultValue = value;
		}

		public PropertyDefinition GetProperty()
		{
			return property;
		}

		public void SetProperty(PropertyDefinition value)
		{
			property = value;
		}

		public PropertyDefinition GetRelatedProperty()
		{
			return relatedProperty;
		}

		public void SetRelatedProperty(PropertyDefinition value)
		{
			relatedProperty = value;
		}

		internal static PropertyDefaultValueChange FromXml(XmlReader xR)
		{
			// Returns null when the reader is on any other element, so the caller can try other
			// types.
			if (xR.Name == XmlElementName)
			{
				var propertyDefaultValueChange = new PropertyDefaultValueChange();
				XmlHelper.A(xR, xR.Name, new XmlHelper.ElementReadAction(reader => propertyDefaultValueChange.ReadXmlContent(reader)), null);
				return propertyDefaultValueChange;
			}

			return null;
		}

		public void WriteXml(XmlWriter xW)
		{
			xW.WriteStartElement(XmlElementName);
			WriteXmlContent(xW);
			xW.WriteEndElement();
		}

		protected void ReadXmlContent(XmlReader xR)
		{
			// The child elements are read in the same order that WriteXmlContent writes them.
			XmlHelper.A(xR, "Version", new Action<int>(ReadVersion));
			XmlHelper.A(xR, "PropertyName", new Action<string>(ReadPropertyName));
			XmlHelper.A(xR, "OldDefaultValue", new Action<string>(ReadOldDefaultValue));
		}

		protected void WriteXmlContent(XmlWriter xW)
		{
			// The invariant culture keeps the number text the same on every machine culture.
			XmlHelper.a(xW, "Version", GetVersion().ToString(CultureInfo.InvariantCulture));
			XmlHelper.a(xW, "PropertyName", GetPropertyName());
			XmlHelper.a(xW, "OldDefaultValue", GetOldDefaultValue());
		}

		private void ReadVersion(int version)
		{
			SetVersion(version);
		}

		private void ReadPropertyName(string value)
		{
			SetPropertyName(value);
		}

		private void ReadOldDefaultValue(string value)
		{
			SetOldDefaultValue(value);
		}
	}
}
