/*
 * Lists every numeric property of every table in a facility model as "Table.Property", sorted,
 * with the null string, when set, placed first.
 */
using App.Properties;
using App.Facility;
using System;
using System.Collections.Generic;
using App.Model;
using App.Expressions2;

namespace Targets
{
	class ColumnValueProvider : IValueSource
	{
		public ColumnValueProvider(string nullString)
		{
			this.nullString = nullString;
		}

		public string[] GetValuesUnder(FacilityModel model)
		{
			// A null model yields null, not an empty array.
			if (model == null)
			{
				return null;
			}

			List<string> values = new List<string>();
			foreach (App.Tables.Table2 item in model.GetTables())
			{
				item.GetScopeContext().ForEachProperty(new Action<PropertyDefinition>((PropertyDefinition property) =>
				{
					if (property is NumericPropertyDefinition)
					{
						values.Add(item.Name + "." + property.Name);
					}
				}));
			}
			values.Sort();

			// Inserting after the sort keeps the null entry at index 0, e.g. [nullString, "A.x",
			// "B.y"].
			if (this.nullString != null)
			{
				values.Insert(0, nullString);
			}

			return values.ToArray();
		}
		private string nullString;
	}
}
