using System.ComponentModel;
using App.Facility;
using Commands;

namespace App.Commands
{
    /// <summary>
    /// Undoable add of an item to one of a model's lists. Subclasses pick the list and the undo
    /// text; Do appends the item (a command given none has the list make a new one, its AddNew)
    /// and Undo takes it out again.
    /// </summary>
    internal abstract class ListInsertCommand<T> : IUndoableAction
    {
        private readonly FacilityModel owner;

        private T item;

        private bool applied;

        protected ListInsertCommand(FacilityModel owner, T item)
        {
            this.owner = owner;
            this.item = item;
        }

        /// <summary>
        /// The list of the model that the item is added to.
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
        /// True while the item is in the list through this command: after Do, until Undo.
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
            if (this.item == null)
            {
                this.item = list.AddNew();
                list.EndNew(list.IndexOf(this.item));
            }
            else
            {
                list.Add(this.item);
            }
            this.applied = true;
            this.OnRedidOrUndid();
        }

        public virtual void Undo()
        {
            this.GetBindingListUnder(this.owner).Remove(this.item);
            this.applied = false;
            this.OnRedidOrUndid();
        }
    }
}
