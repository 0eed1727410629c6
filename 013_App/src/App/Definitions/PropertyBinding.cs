/*
 * Groups a table, a column and a property definition into one immutable record whose three
 * readonly fields are all set by the constructor.
 */
using App.Tables;
using App.Facility;
using Dorvetec;
using App.Model;

namespace App.Definitions
{
	class PropertyBinding
	{
		public PropertyBinding(Table2 target, ObjectRunSpace column, PropertyDefinition property)
		{
			this.Target = target;
			Column = column;
			Property = property;
		}

		public readonly Table2 Target;

		public readonly ObjectRunSpace Column;

		public readonly PropertyDefinition Property;
	}
}
