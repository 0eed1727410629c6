/*
 * Holds a property value that names a table column as "Table.Column" text. CompileValue splits
 * that text, looks up the table and then the column, and caches both in the table and column
 * fields. StringValue, GetObjectValue and ResolveObjectValue read that cached pair. When the
 * referenced table or column is removed, the change handlers call I(null) instead of the base
 * handling.
 */
using System;

namespace App.Tables
{
   internal class ArrivalTimeVariableInstance : global::App.Model.PropertyInstance
   {
      private global::App.Tables.Table2 table;
      private global::App.Model.PropertyDefinition column;

      private global::App.Tables.Table2 GetTable()
      {
         return table;
      }

      public ArrivalTimeVariableInstance(global::App.Tables.TableAndColumnProperty definition, global::App.Model.TableRow row) : base(definition, row)
      {
      }

      public override string StringValue
      {
         get
         {
            // The resolved name is shown only when both table and column are set; otherwise the
            // stored HXJ text is returned.
            if (GetTable() != null && column != null)
            {
               // A table "Orders" with column "Due" gives "Orders.Due".
               return string.Format("{0}.{1}", GetTable().Name, column.Name);
            }

            return base.HXJ;
         }
         set
         {
            base.HXJ = value;
         }
      }

      public override global::PropertyGrid.PropertyGridItem GetGridItemProperties(global::App.Model.PropertyDefinitionSet definitions)
      {
         // The grid edits this value through GetText and SetText and offers
         // GetCandidatePropertyReferences as its candidates.
         return new global::PropertyGrid.PropertyGridItem(Bv().Name, Bv().GetCategory(definitions), HXJ, b(definitions), global::Dorvetec.PropertyGridFeel.list, Bv().GetDisplayName(definitions), Bv().GetDescription(definitions, false), new global::ValueProviders.ReferencePropertyItem<string>(this, GetText, SetText, null, () => GetCandidatePropertyReferences()));
      }

      public override string CompileValue()
      {
         bc();
         // Both fields are cleared before any check, so every early return leaves no table or
         // column from an earlier compile.
         table = null;
         column = null;
         string text = o(HXF);
         if (n(null))
         {
            if (Bv().RequiredValue)
            {
               return global::AddInContexts.ResourceStrings.MC();
            }

            return null;
         }

         // When A returns true, no error is returned and no table or column is resolved.
         if (A<global::App.Tables.TableAndColumnProperty>(text, global::App.Model.PropertyInstance.PropertyFlags.fbF))
         {
            return null;
         }

         // Only a single dot passes: "Orders.Due" gives two parts, while "Orders" or "A.B.C" give
         // one or three and return an error string.
         string[] array = text.Split('.');
         if (array.Length != 2)
         {
            return global::AddInContexts.ResourceStrings.nK();
         }

         // Both lookups must succeed before the fields are set; if either fails, control reaches
         // the final error return.
         var text2 = HXm.GetTables().FindTable(array[0]);
         if (text2 != null)
         {
            global::App.Model.PropertyDefinition ya = text2.GetScopeContext().G(array[1]);
            if (ya != null)
            {
               table = text2;
               column = ya;
               return null;
            }
         }

         return global::AddInContexts.ResourceStrings.nx();
      }

      /// <summary>
      /// This binding has no scope; ResolveObjectValue supplies one.
      /// </summary>
      public override object GetObjectValue => new global::App.Definitions.PropertyBinding(GetTable(), null, column);

      public global::App.Definitions.PropertyBinding ResolveObjectValue(global::App.Tokens.TokenRunSpace token, global::App.Facility.ObjectRunSpace scope)
      {
         if (!IsAReference())
         {
            return new global::App.Definitions.PropertyBinding(GetTable(), scope, column);
         }

         global::App.Facility.ObjectRunSpace resolvedScope = null;
         // A reference value binds the resolved instance's pair with the scope returned through
         // resolvedScope, not the scope passed in.
         var resolved = this.A(token, scope, ref resolvedScope) as ArrivalTimeVariableInstance;
         return new global::App.Definitions.PropertyBinding(resolved.GetTable(), resolvedScope, resolved.column);
      }

      public override void UpdateForParentObjectTableChange(global::App.Tables.Table2 changedTable, global::PropertyGrid.ChangeKind kind)
      {
         // Only removal of this exact table goes to I(null); any other table or change kind goes
         // to the base handler.
         if (GetTable() != null && (object)GetTable() == changedTable && kind == global::PropertyGrid.ChangeKind.Removed)
         {
            I(null);
         }
         else
         {
            base.UpdateForParentObjectTableChange(changedTable, kind);
         }
      }

      public override void UpdateForParentObjectTableColumnChange(global::App.Tables.Table2 changedTable, global::App.Model.PropertyDefinition changedColumn, global::PropertyGrid.ChangeKind kind)
      {
         // Both the table and the column must match, and the kind must be Removed.
         if (GetTable() != null && (object)GetTable() == changedTable && column != null && (object)column == changedColumn && kind == global::PropertyGrid.ChangeKind.Removed)
         {
            I(null);
         }
         else
         {
            base.UpdateForParentObjectTableColumnChange(changedTable, changedColumn, kind);
         }
      }

      private string GetText()
      {
         return HXJ;
      }

      private void SetText(string value)
      {
         HXJ = value;
      }
   }
}
