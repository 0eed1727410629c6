/*
 * Lets a property name a table, either directly or as a reference to another property, and turns
 * that choice into a TableSource at run time. CompileValue checks the text and caches the matched
 * table, which StringValue, GetObjectValue and GetTableSource then read. The cache is cleared on
 * every compile and stays null when the value compiles as a reference. Table and column change
 * notifications clear the text when the cached table is removed.
 */
using System;
using App.Definitions;
using App.Elements;
using App.Facility;
using App.Model;
using App.Tokens;
using AddInContexts;
using PropertyGrid;
using ValueProviders;

namespace App.Tables
{
	internal class ElementFlow : PropertyInstance, IGridItemProvider
	{
		private Table2 table;
		private Table2 GetTable()
		{
			return table;
		}
		public ElementFlow(PropertyDefinition aa, TableRow ab)
			: base(aa, ab)
		{
		}
		public override PropertyGridItem GetGridItemProperties(PropertyDefinitionSet aa)
		{
			// Builds an edit-list grid row whose editor reads and writes the raw value text and
			// offers candidate property references.
			return new PropertyGridItem(GetDefinition().Name,
				GetDefinition().GetCategory(aa),
				this.ValueString,
				this.GetDisplayValue(aa),
				Dorvetec.PropertyGridFeel.editlist,
				GetDefinition().GetDisplayName(aa),
				GetDefinition().GetDescription(aa, false),
				new ReferencePropertyItem<string>(
					this,
					new Func<string>(this.GetValueText),
					new Action<string>(this.SetValueText),
					null,
					new Func<PropertyReference[]>(this.GetCandidatePropertyReferences)));
		}
		public override object GetNativeObject()
		{
			return ValueString;
		}
		public override string StringValue
		{
			get
			{
				if (GetTable() != null)
				{
					return GetTable().Name;
				}
				return base.StringValue;
			}
			set
			{
				base.StringValue = value;
			}
		}
		public override string CompileValue()
		{
			ResetCompileState();
			table = null;
			// The checks run in a fixed order. An empty value is settled first, and is an error
			// only when the definition requires a value. A reference expression is tried next.
			// Only then is the text treated as a plain table name, which must contain no dot and
			// must match a table whose scope index is not -1.
			string aa = NormalizeExpression(CompiledString);
			if (IsEmptyValue(null))
			{
				if (GetDefinition().RequiredValue)
				{
					return ResourceStrings.ValueRequired();
				}
				return null;
			}
			if (TryCompileExpression<SequenceDefinition>(aa, PropertyFlags.AllowReference))
			{
				return null;
			}
			if (aa.Contains("."))
			{
				return ResourceStrings.InvalidTableName();
			}
			Table2 ab = this.ParentModel.GetTables().Find(aa);
			if (ab != null)
			{
				if (ab.GetScopeContext().GetIndex() != -1)
				{
					// This is the only path that caches a table and keeps the normalized name as
					// the compiled text.
					table = ab;
					CompiledString = aa;
					return null;
				}
				return ResourceStrings.TableNotSelectable();
			}
			return ResourceStrings.TableNotFound();
		}
		public override object GetObjectValue
		{
			get
			{
				return GetTable();
			}
		}
		public TableSource GetTableSource(TokenRunSpace aa, ObjectRunSpace ab)
		{
			// A direct name uses the table cached by CompileValue together with the caller's run
			// space. A reference follows the chain and uses whatever the final property holds,
			// which gives a null table when that value is not a Table2.
			if (!IsAReference())
			{
				return new TableSource(GetTable(), null, ab, null, null);
			}
			ObjectRunSpace ac = null;
			ElementRunSpace ad = null;
			PropertyInstance ae = ResolveReferencedProperty(aa, ab, ref ac, ref ad);
			return new TableSource(ae.ValueObject as Table2, null, ac, ad, null);
		}
		/// <summary>
		/// The property this one names on the running object, followed up through the objects
		/// holding each found property while it names one in turn (as a repeat group resolves the
		/// group it names); <paramref name="ownerRunSpace"/> is set to the object the last one was
		/// read on. This property when the object has no such property.
		/// </summary>
		private PropertyInstance ResolveReferencedProperty(TokenRunSpace token, ObjectRunSpace objectRunSpace, ref ObjectRunSpace ownerRunSpace, ref ElementRunSpace elementRunSpace)
		{
			PropertyInstance property = this;
			ObjectRunSpace runSpace = objectRunSpace;
			ownerRunSpace = objectRunSpace;
			while (runSpace != null && property.IsAReference())
			{
				PropertyInstance referenced = property.ResolveReference(runSpace.Definition);
				if (referenced == null)
					break;
				property = referenced;
				ownerRunSpace = runSpace;
				runSpace = runSpace.ParentObjectRunSpace2;
			}
			return property;
		}
		public override void UpdateForParentObjectTableChange(Table2 aa, ChangeKind ab)
		{
			// Removing the table this property resolved to clears the value. Any other change, or
			// a change to a different table, goes to the base.
			if (GetTable() != null && aa == GetTable() && ab == ChangeKind.RemovedProject)
			{
				SetValueText(null);
			}
			else
			{
				base.UpdateForParentObjectTableChange(aa, ab);
			}
		}
		public override void UpdateForParentObjectTableColumnChange(Table2 aa, PropertyDefinition ab, ChangeKind ac)
		{
			// Follows the same rule as table changes, keyed on the table whose column changed.
			if (GetTable() != null && aa == GetTable() && ac == ChangeKind.RemovedProject)
			{
				SetValueText(null);
			}
			else
			{
				base.UpdateForParentObjectTableColumnChange(aa, ab, ac);
			}
		}
		/// <summary>The default the grid shows beside the value: the definition's default as this property holds it.</summary>
		private string GetDisplayValue(PropertyDefinitionSet aa)
		{
			return GetDefaultValue(aa);
		}
		private string GetValueText()
		{
			return ValueString;
		}
		private void SetValueText(string aa)
		{
			ValueString = aa;
		}
	}

}
