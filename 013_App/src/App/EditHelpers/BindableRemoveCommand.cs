/*
 * Removes an importer-derived item from a model list as an undoable step while keeping the data
 * bindings that point at it. Subclasses pick the list through ListFrom and the restore call
 * through RestoreAddInBindings. The base records the item's position once, saves binding state
 * before removal, and replays that state after the item is reinserted.
 */
using App.Facility;
using Commands;
using Csv;
using ValueProviders;

namespace App.EditHelpers
{
    internal abstract class BindableRemoveCommand<TItem> : IUndoableAction where TItem : ImporterBase
    {
        protected abstract System.ComponentModel.BindingList<TItem> ListFrom(FacilityModel model);

        protected abstract void RestoreAddInBindings(ITableBindings bindings, object state);

        protected TItem GetItem()
        {
            return this.item;
        }

        private FacilityModel GetModel()
        {
            return this.model;
        }

        private readonly TItem item;

        private readonly FacilityModel model;

        private readonly int index;

        private readonly System.Collections.Generic.List<System.Tuple<ITableBindings, object>> savedBindings
            = new System.Collections.Generic.List<System.Tuple<ITableBindings, object>>();

        protected BindableRemoveCommand(TItem item, FacilityModel model)
        {
            this.item = item;
            this.model = model;
            // ListFrom runs here, inside the base constructor, so an override must not depend on
            // fields that a derived constructor sets.
            this.index = this.ListFrom(this.GetModel()).IndexOf(this.GetItem());
        }

        public void Do()
        {
            foreach (ITableBindings bindings in this.GetModel().EnumerateIntelligentObjects())
            {
                // Only bindings objects that return non-null state are kept, each paired with the
                // bindings object that produced it.
                object state = bindings.SaveDataBindingsFor(this.GetItem());
                if (state != null)
                    savedBindings.Add(System.Tuple.Create<ITableBindings, object>(bindings, state));
            }
            this.ListFrom(this.GetModel()).Remove(this.GetItem());
        }

        public void Undo()
        {
            // The item goes back at the position recorded in the constructor first, and only then
            // are the saved bindings restored.
            this.ListFrom(this.GetModel()).Insert(this.index, this.GetItem());
            using (var enumerator = SequenceHelper.A(this.savedBindings).A())
            {
                while (enumerator.MoveNext())
                {
                    var entry = enumerator.Current;
                    RestoreAddInBindings(entry.Item1, entry.Item2);
                }
            }
            // Clearing lets the next Do capture fresh state instead of adding to pairs left from
            // an earlier run.
            this.savedBindings.Clear();
        }
    }
}
