/*
 * Undoable actions that add, remove and reorder log expression items in a list for one facility.
 * Each action saves in Do what Undo needs to reverse it. Add uses the binding list's AddNew the
 * first time and re-adds the same instance on later runs. Remove and move go through the
 * collection's RemoveAndNotify and InsertAndNotify, keeping the state object that removal returns
 * and handing it back on insertion. Each action changes the list only for items whose GetOwner()
 * equals the facility it was built with, and each updates the grid selection through the
 * controller afterwards.
 */
using System;
using System.ComponentModel;

namespace App.Commands
{
    /// <summary>
    /// Adds one new expression to a binding list. The description is a format string whose {0}
    /// receives the item's name in ToString.
    /// </summary>
    internal class AddItemCommand<T> : global::Commands.IUndoableAction where T : global::ValueProviders.LogExpressionBase
    {
        internal AddItemCommand(global::Commands.ProjectController anApp, global::App.Facility.FacilityModel anOwner, BindingList<T> aBindingList, string aDescription)
        {
            this.app = anApp;
            this.owner = anOwner;
            this.bindingList = aBindingList;
            this.description = aDescription;
        }

        public void Do()
        {
            // The first Do creates the item through AddNew. A repeated Do after Undo re-adds that
            // same instance instead of creating another, so redo brings back the exact object that
            // Undo removed.
            if (this.item == null)
            {
                this.item = this.bindingList.AddNew();
            }
            else
            {
                this.bindingList.Add(this.item);
            }
            // Selects the added item in the grid under the owning facility.
            this.app.SelectGridObject(this.item, this.owner, null);
        }

        public void Undo()
        {
            // The item is removed only while this facility still owns it. The grid selection is
            // cleared either way.
            if (this.item.GetOwner() == this.owner)
            {
                this.bindingList.Remove(this.item);
            }
            this.app.SelectGridObject(null, null, null);
        }

        public override string ToString()
        {
            return string.Format(this.description, this.item.GetName());
        }

        private readonly global::Commands.ProjectController app;

        private readonly global::App.Facility.FacilityModel owner;

        private readonly BindingList<T> bindingList;

        private readonly string description;

        private T item;
    }

    /// <summary>
    /// Removes a given expression from a LogExpressionCollection and puts it back at its old
    /// position on Undo.
    /// </summary>
    internal class RemoveItemCommand<T> : global::Commands.IUndoableAction where T : global::ValueProviders.LogExpressionBase
    {
        internal RemoveItemCommand(global::Commands.ProjectController anApp, global::App.Facility.FacilityModel anOwner, global::App.Expressions2.LogExpressionCollection<T> aBindingList, T anItem, string aDescription)
        {
            this.app = anApp;
            this.owner = anOwner;
            this.expressions = aBindingList;
            this.item = anItem;
            this.description = aDescription;
        }

        public void Do()
        {
            // The index is taken when Do runs, not at construction, so a redo after an undo
            // records the position the item has at that moment.
            this.index = this.item.GetOwner() == this.owner ? this.expressions.IndexOf(this.item) : -1;
            // Items not owned by this facility are left in place. Their index is set to -1 so
            // Undo does not reinsert them.
            if (this.item.GetOwner() == this.owner)
            {
                // The returned state is opaque here. It is kept only so Undo can pass it back to
                // InsertAndNotify.
                this.state = this.expressions.RemoveAndNotify(this.item);
            }
            this.app.SelectGridObject(null, null, null);
        }

        public void Undo()
        {
            // An index of -1 means Do removed nothing, so nothing is reinserted.
            if (this.index >= 0)
            {
                this.expressions.InsertAndNotify(this.index, this.item, this.state);
            }
            // The state is dropped once it has been used. The next Do saves a new one.
            this.state = null;
            // After Undo the restored item is selected again.
            this.app.SelectGridObject(this.item, this.owner, null);
        }

        public override string ToString()
        {
            return string.Format(this.description, this.item.GetName());
        }

        private readonly global::Commands.ProjectController app;

        private readonly global::App.Facility.FacilityModel owner;

        private readonly global::App.Expressions2.LogExpressionCollection<T> expressions;

        private readonly T item;

        private readonly string description;

        private int index;

        private object state;
    }

    /// <summary>
    /// Moves an expression one place left or right in its collection. Undo moves it one place back
    /// the other way.
    /// </summary>
    internal class MoveItemCommand<T> : global::Commands.IUndoableAction where T : global::ValueProviders.LogExpressionBase
    {
        internal MoveItemCommand(global::Commands.ProjectController anApp, global::App.Facility.FacilityModel anOwner, global::App.Expressions2.LogExpressionCollection<T> aBindingList, T anItem, string aDescription, global::Dorvetec.Subdermal.DorvetecCommand aCommand)
        {
            this.app = anApp;
            this.owner = anOwner;
            this.expressions = aBindingList;
            this.item = anItem;
            this.description = aDescription;
            this.command = aCommand;
        }

        public void Do()
        {
            // Do and Undo both work from the item's current index, not from saved indices, so each
            // call shifts it by one from wherever it is now. Example: an item at 3 moved left goes
            // to 2 in Do, and Undo reads 2 and puts it back at 3.
            this.oldIndex = this.expressions.IndexOf(this.item);
            global::Dorvetec.Subdermal.DorvetecCommand dorvetecCommand = this.command;
            // Any command other than MoveLogExpressionColumnLeft counts as a move right. The new
            // index is not range-checked here. MoveActiveLogExpression builds this command only
            // after its CanMove check passes.
            if (dorvetecCommand.Equals(global::Dorvetec.Subdermal.DorvetecCommand.MoveLogExpressionColumnLeft))
            {
                this.newIndex = this.oldIndex - 1;
            }
            else
            {
                this.newIndex = this.oldIndex + 1;
            }
            if (this.item.GetOwner() == this.owner)
            {
                // The move is a remove followed by an insert. In [a,b,c,d], moving b right gives
                // newIndex 2. Removing b leaves [a,c,d], and inserting at 2 gives [a,c,b,d].
                this.state = this.expressions.RemoveAndNotify(this.item);
                this.expressions.InsertAndNotify(this.newIndex, this.item, this.state);
                this.app.SelectGridObject(this.item, this.owner, null);
            }
        }

        public void Undo()
        {
            this.oldIndex = this.expressions.IndexOf(this.item);
            global::Dorvetec.Subdermal.DorvetecCommand dorvetecCommand = this.command;
            if (dorvetecCommand.Equals(global::Dorvetec.Subdermal.DorvetecCommand.MoveLogExpressionColumnLeft))
            {
                // Undo flips the direction, so a left move is undone by moving the item one place
                // right.
                this.newIndex = this.oldIndex + 1;
            }
            else
            {
                this.newIndex = this.oldIndex - 1;
            }
            if (this.item.GetOwner() == this.owner)
            {
                this.state = this.expressions.RemoveAndNotify(this.item);
                this.expressions.InsertAndNotify(this.newIndex, this.item, this.state);
                // The state is needed only between the remove and the insert, so it is cleared
                // afterwards.
                this.state = null;
                this.app.SelectGridObject(this.item, this.owner, null);
            }
        }

        public override string ToString()
        {
            return string.Format(this.description, this.item.GetName());
        }

        private readonly global::Commands.ProjectController app;

        private readonly global::App.Facility.FacilityModel owner;

        private readonly global::App.Expressions2.LogExpressionCollection<T> expressions;

        private readonly T item;

        private readonly string description;

        private readonly global::Dorvetec.Subdermal.DorvetecCommand command;

        private int oldIndex;

        private int newIndex;

        private object state;
    }
}
