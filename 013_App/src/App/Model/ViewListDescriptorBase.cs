/*
 * Exposes the rows that point at a row through a key-state column as a row's list property. The
 * name is the parent table name plus a suffix, and the display suffix is the key name when b is
 * set. GetListFor asks the editor for a list built from the key column and the subclass's
 * ViewType.
 */
using System.ComponentModel;
using App.Properties;
using App.Tables;

namespace App.Model
{
    internal abstract class ViewListDescriptorBase : App.Expressions3.ListDescriptorBase
    {
        public ViewListDescriptorBase(TableKeyProperty fkStateDef, string suffix, bool b)
            : base(string.Concat(fkStateDef.GetParentState().Name, suffix), b ? fkStateDef.Name: null)
        {
            this.keyState = fkStateDef;
        }
        /// <summary>
        /// Hides the base GetSuffix and returns the key column; calls through a ListDescriptorBase
        /// reference still get the suffix string.
        /// </summary>
        public new TableKeyProperty GetSuffix() { return this.keyState; }

        public TableKeyProperty B() { return this.keyState; }

        private readonly TableKeyProperty keyState;

        protected override IBindingList GetListFor(TableEditor generatedWorld, TableRow me)
        {
            return generatedWorld.GetDescriptorEditor(me, this.keyState, this.ViewType);
        }

        public override Table2 Table
        {
            get { return this.keyState.GetParentState(); }
        }

        protected abstract Table2.ValueSource ViewType { get; }
    }
}
