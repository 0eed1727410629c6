/*
 * Base for list property kinds. Its constructor builds a hidden, optional ListData repeating
 * definition whose child is the subclass's item definition. Its static ReadElement chooses the
 * list kind from the XML element name, creates that list on the facility and lets the list read
 * itself.
 */
using System.Xml;
using AddInContexts;
using AgentStatistics;
using App.Facility;
using App.Model;

namespace App.Properties
{
	internal abstract class ListPropertyBase : PropertyGridContext
	{
		protected abstract PropertyDefinition CreatePropertyDefinition();

		public ListPropertyBase(string name, ModelContext context)
			: base(name, context)
		{
			RepeatingPropertyDefinition listData = new RepeatingPropertyDefinition("ListData", this);
			// CreatePropertyDefinition is a virtual call made inside the constructor, so the
			// subclass override runs before the subclass constructor body.
			listData.ChildDefinitions.Add(CreatePropertyDefinition());
			GetPropertyDefinitions().Add(listData);
			listData.RequiredValue = false;
			listData.SetLocalVisible(false, GetPropertyDefinitions());
		}

		public override bool IsJustAFactory
		{
			get
			{
				return true;
			}
		}

		public static ListDefinition ReadElement(XmlReader reader, LoadContext context, FacilityModel facility)
		{
			ListDefinition list = null;
			string name = reader.Name;
			switch (name)
			{
				case "StringList":
					list = facility.CreateStringList(null);
					break;
				case "NodeList":
					list = facility.CreateNodeList(null);
					break;
				case "ObjectList":
					list = facility.CreateObjectList(null);
					break;
				case "TransporterList":
					list = facility.CreateTransporterList(null);
					break;
			}
			if (list != null)
			{
				list.ReadFromXml(reader, context, facility);
			}
			// For an unknown element name nothing is read, an error is reported and null is
			// returned, so the caller must move the reader past the element.
			if (list == null)
			{
				context.ReportError(string.Format(ResourceStrings.UnknownListType(), name), null);
			}
			return list;
		}
	}
}
