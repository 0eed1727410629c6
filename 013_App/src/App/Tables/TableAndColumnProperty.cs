/*
 * Defines a list-format property kind whose choices come from a ColumnValueProvider seeded with
 * its null string, and whose grid label and description come from resource strings.
 */
using System.Collections.Generic;
using System.Drawing.Design;
using System.Windows.Forms;
using Dorvetec;
using Dorvetec.Containers;

namespace App.Tables
{
	[PropertyDefinitionName("TableAndColumnProperty")]
	class TableAndColumnProperty : global::App.Model.PropertyDefinition
	{
		public TableAndColumnProperty(string name) : base(name)
		{
			DefaultString = NullString;
			DataFormat = DataFormat.List;
		}

		/// <summary>
		/// Each row gets a new ArrivalTimeVariableInstance tied to this definition.
		/// </summary>
		public override global::App.Model.PropertyInstance CreateInstance(global::App.Model.TableRow row)
		{
			return new ArrivalTimeVariableInstance(this, row);
		}

		public override string GetGridObjectClassName()
		{
			return global::AddInContexts.ResourceStrings.TableAndColumnPropertyName();
		}

		public override string GetGridObjectDescription()
		{
			return global::AddInContexts.ResourceStrings.TableAndColumnPropertyDescription();
		}

		internal override global::App.Expressions2.IValueSource ValueProvider
		{
			get
			{
				// A new provider is built on each read, so it carries the current NullString.
				return new Targets.ColumnValueProvider(NullString);
			}
		}
	}
}
