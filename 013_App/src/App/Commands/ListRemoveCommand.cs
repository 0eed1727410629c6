using System.ComponentModel;
using App.Facility;
using Commands;

namespace App.Commands
{
    /// <summary>
    /// Undoable removal of an item from one of a model's lists. Subclasses pick the list and the
    /// undo text; Undo puts the item back at the position it was removed from.
    /// </summary>
    internal abstract class ListRemoveCommand<T> : IUndoableAction
    {
        private readonly FacilityModel owner;

        private readonly T item;

        private int index;

        private bool applied;

        protected ListRemoveCommand(FacilityModel owner, T item)
        {
            this.owner = owner;
            this.item = item;
        }

        /// <summary>
        /// The list of the model that the item is removed from.
        /// </summary>
        protected abstract BindingList<T> GetBindingListUnder(FacilityModel owner);

        protected T GetItem()
        {
            return this.item;
        }

        protected FacilityModel GetOwner()
        {
            return this.owner;
        }

        /// <summary>
        /// True while the item is out of the list through this command: after Do, until Undo.
        /// </summary>
        protected bool IsApplied()
        {
            return this.applied;
        }

        /// <summary>
        /// Called after every Do and Undo.
        /// </summary>
        protected virtual void OnRedidOrUndid()
        {
        }

        public virtual void Do()
        {
            BindingList<T> list = this.GetBindingListUnder(this.owner);
            // The position is taken at each Do, so a redo restores the item where it was last
            // removed from.
            this.index = list.IndexOf(this.item);
            list.RemoveAt(this.index);
            this.applied = true;
            this.OnRedidOrUndid();
        }

        public virtual void Undo()
        {
            this.GetBindingListUnder(this.owner).Insert(this.index, this.item);
            this.applied = false;
            this.OnRedidOrUndid();
        }
    }
}
