/*
 * Defines the property type that refers to a link object. It passes the link object type to the
 * object-reference base and creates a LinkNameProperty for each table row. It takes its grid class
 * name and description from resource strings.
 */
using AddInContexts;
using App.Containers;
using App.Elements;
using App.Model;
using App.Properties;
using ObjectReferenceProperty = App.Properties.ObjectReferenceProperty;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using App.Links;

namespace App.Facility
{
	[PropertyDefinitionName("LinkProperty")]
	internal class LinkPropertyDefinition : ObjectReferenceProperty
	{
		public LinkPropertyDefinition(string name)
			: base(name, ValidObjectType.Link)
		{
		}

		public override PropertyInstance CreateInstance(TableRow row)
		{
			return new LinkNameProperty(this, row);
		}

		public override string GetGridObjectClassName()
		{
			return ResourceStrings.LinkPropertyClassName();
		}

		public override string GetGridObjectDescription()
		{
			return ResourceStrings.LinkPropertyDescription();
		}

		protected override ElementDefinitionBase ElementReferenceValueTypeCore
		{
			get
			{
				// The referenced element type is looked up from HwY on every read rather than
				// stored in a field.
				return LinkElement.GetFromContext(HwY);
			}
		}
	}
}
