/*
 * Abstract base for weighted row picks that draw their weights from a numeric column. It holds the
 * column, reports its name for messages, and matches property references either by identity or by
 * name plus exact runtime type.
 */
#pragma warning disable CS0612
#pragma warning disable CS0618
using System;

namespace App.Tokens
{
    #region Namespaces

    using App.Model;
	using App.Properties;
	using App.Tables;
	using Csv;

    #endregion

    internal abstract class TableColumnFunction : CumulativeTableFunction
	{
        protected NumericPropertyDefinition Column;
        public TableColumnFunction(NumericPropertyDefinition dur, int childCount) : base(childCount) { this.Column = dur; }
        protected override string GetTableColumnName() { return Column.Name; }

        public override bool MakesPropertyReference(PropertyDefinition yA) { return (object)this.Column == (object)yA; }
        /// <summary>
        /// The name must match by NameComparer and the column's runtime type must equal ptype
        /// exactly; a subclass type does not match.
        /// </summary>
        public override Boolean MakesPropertyReference(String name, System.Type ptype) { return (this.Column != null && NameComparer.a(name, this.Column.Name) && this.Column!.GetType() == ptype); }

        protected int GetPrecedence() { return this.Column.dup; }
    }
}
