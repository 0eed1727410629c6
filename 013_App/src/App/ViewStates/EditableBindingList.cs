/*
 * Wraps a binding list so that grid edits, insertions and removals are recorded as undoable
 * actions on the project context's HUX. Item adds and row edits are bracketed: the begin step
 * opens a HUX group and enters the controller's refresh lock, and the matching end or cancel step
 * exits the lock and then ends or cancels the group. Column descriptors are replaced by
 * EditableDescriptor, so each value set records a SetValueAction. When a PropertyGridContext is
 * supplied, child lists and items that are not owned by that context become read-only, and a
 * hidden boolean column marks them as inherited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using App.EditHelpers;
using App.Expressions2;
using App.Model;
using App.Support2;
using Commands;
using PropertyGrid;
using Resources;
using Publishing;

namespace App.ViewStates
{
    /// <summary>
    /// Carries the controller and optional context down to every child list created through
    /// CreateList, so nested lists record to the same HUX.
    /// </summary>
    internal class EditableBindingList : DescriptorBindingList<object>
    {
        private ProjectController controller;
        private PropertyGridContext context;

        public EditableBindingList(IBindingList list, ProjectController controller, PropertyGridContext context = null) : base(list)
        {
            this.controller = controller;
            this.context = context;
        }

        protected override DescriptorBindingList<object> CreateList(IBindingList list, object owner)
        {
            // Items that do not implement IOwnershipCheck count as owned, so their child lists
            // keep the source list's Allow flags unchanged.
            bool owned = true;
            IOwnershipCheck ownershipCheck = owner as IOwnershipCheck;
            if (ownershipCheck != null)
            {
                owned = ownershipCheck.IsOwnedBy(context);
            }
            // Each Allow flag is the source list's flag ANDed with ownership. For example, a list
            // allowing removal under an owner not owned by the context gets AllowRemove false.
            return new EditableBindingList(list, controller, context)
            {
                AllowEdit = list.AllowEdit & owned,
                AllowNew = list.AllowNew & owned,
                AllowRemove = list.AllowRemove & owned
            };
        }

        /// <summary>
        /// Opens a group and takes the refresh lock; OnEndNew or OnCancelNew must follow to release
        /// both, and OnRemovedItem can also release them.
        /// </summary>
        protected override void OnBeginAddNew()
        {
            controller.GetProjectContext().HUX.BeginGroup();
            controller.EnterRefreshLock();
        }

        protected override void OnEndAddNew(IBindingList list, object item, int index)
        {
            // Insertions made while HUX reports that it is executing are not recorded, so only
            // edits made outside HUX execution become new InsertActions.
            if (!controller.GetProjectContext().HUX.IsExecuting())
            {
                controller.GetProjectContext().HUX.Record(new InsertAction(list, item, index), null, null);
            }
        }

        protected override void OnEndNew()
        {
            controller.ExitRefreshLock();
            // Releases the lock before closing the group, mirroring the reverse of OnBeginAddNew's
            // order.
            controller.GetProjectContext().HUX.EndGroup((Func<IDisposable>)null, (Func<IDisposable>)null, (string)null);
        }

        protected override void OnCancelNew()
        {
            controller.ExitRefreshLock();
            controller.GetProjectContext().HUX.CancelGroup();
        }

        protected override void OnInsertItem(IBindingList list, object item, int index)
        {
            if (!controller.GetProjectContext().HUX.IsExecuting())
            {
                controller.GetProjectContext().HUX.Record(new InsertAction(list, item, index), null, null);
            }
        }

        protected override object OnRemovingItem(IBindingList list, object item, int index)
        {
            // For lists that support restoring, a handle is taken before the item leaves the list;
            // OnRemovedItem receives it as removingValue and stores it in the RemoveAction.
            Dorvetec.IListWithRestorableItems restorableList = list as Dorvetec.IListWithRestorableItems;
            if (restorableList != null)
            {
                return restorableList.GetRestoreHandleForRemovalOfItemAt(index);
            }
            return base.OnRemovingItem(list, item, index);
        }

        protected override void OnRemovedItem(IBindingList list, object item, int index, object removingValue)
        {
            // Detects a new row being discarded. If the last recorded command is an InsertAction
            // at the same index and a group is open, the removal undoes a pending add-new. For
            // example, AddNew records an insert at 5; removing row 5 while grouping cancels the
            // group and records nothing.
            IUndoableAction lastAction = controller.GetProjectContext().HUX.GetLastCommand();
            int insertedIndex = -1;
            InsertAction insertAction = lastAction as InsertAction;
            if (insertAction != null)
            {
                insertedIndex = insertAction.GetIndex();
            }
            if (insertedIndex == index && controller.GetProjectContext().HUX.IsGrouping())
            {
                // Releases the lock and group opened by OnBeginAddNew, because this removal ends
                // that add-new.
                controller.ExitRefreshLock();
                controller.GetProjectContext().HUX.CancelGroup();
                return;
            }
            // A RemoveAction is recorded only when D() returns false and HUX is not executing.
            if (!D() && !controller.GetProjectContext().HUX.IsExecuting())
            {
                controller.GetProjectContext().HUX.Record(new RemoveAction(c(), item, index, removingValue), null, null);
            }
        }

        protected override PropertyDescriptor WrapDescriptor(PropertyDescriptor descriptor, DescriptorBindingList<object>.ChangeReason reason)
        {
            // The change reason is ignored; every column is wrapped the same way, so all value
            // sets go through EditableDescriptor.
            return new EditableDescriptor(descriptor, this, controller, GetAdditionalAttributesFor(descriptor));
        }

        /// <summary>
        /// Attributes added to a column's own when it is wrapped; none here.
        /// </summary>
        protected virtual Attribute[] GetAdditionalAttributesFor(PropertyDescriptor original)
        {
            return new Attribute[0];
        }

        protected override void AddMoreDescriptors(List<PropertyDescriptor> descriptors)
        {
            if (context != null)
            {
                // The hidden inherited column is added only when a context exists, since ownership
                // is judged against that context.
                descriptors.Add(new InheritedDescriptor(context));
            }
        }

        public override void BeginEdit()
        {
            // The base edit starts before the group opens; CancelEdit and EndEdit release the lock
            // and group before calling the base.
            base.BeginEdit();
            controller.GetProjectContext().HUX.BeginGroup();
            controller.EnterRefreshLock();
        }

        public override void CancelEdit()
        {
            controller.ExitRefreshLock();
            controller.GetProjectContext().HUX.CancelGroup();
            base.CancelEdit();
        }

        public override void EndEdit()
        {
            controller.ExitRefreshLock();
            // CreateEditScope is handed to EndGroup as the second factory; each scope it creates
            // calls BeginEdit on this list when constructed and EndEdit when disposed.
            controller.GetProjectContext().HUX.EndGroup((Func<IDisposable>)null, new Func<IDisposable>(CreateEditScope), (string)null);
            base.EndEdit();
        }

        private IDisposable CreateEditScope()
        {
            return new EditScope(this);
        }

        /// <summary>
        /// Do inserts the item back at its recorded index and Undo removes whatever is at that
        /// index, so both rely on the list matching its state when the action was recorded.
        /// </summary>
        private class InsertAction : IUndoableAction
        {
            private IBindingList list;
            private object item;
            private int index;

            public InsertAction(IBindingList list, object item, int index)
            {
                this.list = list;
                this.item = item;
                this.index = index;
            }

            /// <summary>
            /// Read by OnRemovedItem to match a removal against the insert of a pending add-new.
            /// </summary>
            public int GetIndex()
            {
                return index;
            }

            public void Do()
            {
                list.Insert(index, item);
            }

            public void Undo()
            {
                list.RemoveAt(index);
            }

            public override string ToString()
            {
                return LocalizedStrings.InsertListItem();
            }
        }

        /// <summary>
        /// Holds the restore handle from the removal so Undo can put the item back through
        /// RestoreItemAt rather than a plain Insert.
        /// </summary>
        private class RemoveAction : IUndoableAction
        {
            private IBindingList list;
            private object item;
            private int index;
            private object restoreHandle;

            public RemoveAction(IBindingList list, object item, int index, object removingValue)
            {
                this.list = list;
                this.item = item;
                this.index = index;
                restoreHandle = removingValue;
            }

            public void Do()
            {
                Dorvetec.IListWithRestorableItems restorableList = list as Dorvetec.IListWithRestorableItems;
                if (restorableList != null)
                {
                    // The handle is taken again on every Do, so a redo after an undo stores a
                    // handle for the current removal rather than reusing the old one.
                    restoreHandle = restorableList.GetRestoreHandleForRemovalOfItemAt(index);
                }
                list.RemoveAt(index);
            }

            public void Undo()
            {
                Dorvetec.IListWithRestorableItems restorableList = list as Dorvetec.IListWithRestorableItems;
                // A plain Insert at the recorded index is the fallback when the list cannot
                // restore items or no handle was captured.
                if (restorableList != null && restoreHandle != null)
                {
                    restorableList.RestoreItemAt(index, item, restoreHandle);
                    return;
                }
                list.Insert(index, item);
            }

            public override string ToString()
            {
                return LocalizedStrings.RemoveListItem();
            }
        }

        /// <summary>
        /// Replays a property change in either direction. Descriptors implementing IValueSetter
        /// thread a state object through each call, and the state returned by each set replaces the
        /// stored one.
        /// </summary>
        private class SetValueAction : IUndoableAction
        {
            private ProjectController controller;
            private readonly PropertyDescriptor descriptor;
            private readonly object component;
            private readonly object oldValue;
            private readonly object newValue;
            private readonly bool isCredential;
            private object state;

            public SetValueAction(ProjectController controller, PropertyDescriptor descriptor, object component, object oldValue, object newValue, object state, bool isCredential = false)
            {
                this.controller = controller;
                this.descriptor = descriptor;
                this.component = component;
                this.oldValue = oldValue;
                this.newValue = newValue;
                this.state = state;
                this.isCredential = isCredential;
            }

            public void Do()
            {
                IValueSetter setter = descriptor as IValueSetter;
                if (setter != null)
                {
                    state = setter.SetValue(component, newValue, state);
                    return;
                }
                descriptor.SetValue(component, newValue);
            }

            public void Undo()
            {
                IValueSetter setter = descriptor as IValueSetter;
                if (setter != null)
                {
                    state = setter.SetValue(component, oldValue, state);
                    return;
                }
                descriptor.SetValue(component, oldValue);
            }

            private string FormatValue(object value)
            {
                // Non-string values are formatted with the descriptor's converter when it can
                // produce a string; strings and anything without such a converter fall back to
                // ToString.
                if (value.GetType() != typeof(string) && descriptor != null)
                {
                    TypeConverter converter = descriptor.Converter;
                    if (converter != null && converter.CanConvertTo(typeof(string)))
                    {
                        return converter.ConvertTo(value, typeof(string)) as string;
                    }
                }
                return value.ToString();
            }

            public override string ToString()
            {
                // For credential properties, only the display name is shown and both values are
                // left out of the text.
                if (isCredential)
                {
                    return string.Format(LocalizedStrings.ChangePropertyDescriptorCredentialValue(), descriptor.DisplayName);
                }
                // A null old or new value is shown as the localized no-value text rather than
                // being formatted.
                string oldText = LocalizedStrings.NoValueText();
                if (oldValue != null)
                {
                    oldText = FormatValue(oldValue);
                }
                string newText = LocalizedStrings.NoValueText();
                if (newValue != null)
                {
                    newText = FormatValue(newValue);
                }
                return string.Format(LocalizedStrings.ChangePropertyDescriptorValue(), descriptor.DisplayName, oldText, newText);
            }
        }

        /// <summary>
        /// Wraps a column descriptor so that every value set through it is applied by the base
        /// class and then recorded on HUX with the value it replaced.
        /// </summary>
        private class EditableDescriptor : DescriptorBindingList<object>.WrappedDescriptor
        {
            private ProjectController controller;

            public EditableDescriptor(PropertyDescriptor descriptor, EditableBindingList list, ProjectController controller, Attribute[] additionalAttributes) : base(descriptor, list, additionalAttributes)
            {
                this.controller = controller;
            }

            public override void SetValue(object component, object value)
            {
                // The old value is read before the base set so the recorded action can undo to it.
                object oldValue = A().GetValue(component);
                object state = base.SetValue(component, value, null);
                object view, element;
                controller.GetCurrentView(out view, out element);
                // The credential flag is set when the descriptor's attributes contain a
                // SpecialEditorAttribute built from VisitStage.Member14; it only changes how the
                // action describes itself.
                bool isCredential = A().Attributes.Contains(new Dorvetec.Containers.SpecialEditorAttribute(VisitStage.Member14));
                // This overload records the current view and element alongside the action, while
                // the state-passing overload below records null for both.
                controller.GetProjectContext().HUX.Record(new SetValueAction(controller, A(), component, oldValue, value, state, isCredential), view, element);
            }

            public override object SetValue(object component, object value, object state)
            {
                object oldValue = A().GetValue(component);
                object newState = base.SetValue(component, value, state);
                // Returns the base setter's new state so callers can pass it into the next set;
                // such changes are never marked as credential.
                controller.GetProjectContext().HUX.Record(new SetValueAction(controller, A(), component, oldValue, value, newState, false), null, null);
                return newState;
            }
        }

        /// <summary>
        /// Read-only boolean column named _Is_Inherited_ that is kept out of the grid by
        /// BrowsableAttribute(false).
        /// </summary>
        private class InheritedDescriptor : PropertyDescriptor
        {
            private PropertyGridContext context;

            internal InheritedDescriptor(PropertyGridContext context) : base("_Is_Inherited_", new Attribute[] { new BrowsableAttribute(false) })
            {
                this.context = context;
            }

            public override Type PropertyType
            {
                get { return typeof(bool); }
            }

            public override object GetValue(object component)
            {
                IOwnershipCheck ownershipCheck = component as IOwnershipCheck;
                // True only for components that implement IOwnershipCheck and are not owned by the
                // context; every other component reads false.
                if (ownershipCheck != null && !ownershipCheck.IsOwnedBy(context))
                {
                    return true;
                }
                return false;
            }

            public override Type ComponentType
            {
                get { return typeof(object); }
            }

            public override bool IsReadOnly
            {
                get { return true; }
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override void ResetValue(object component)
            {
            }

            /// <summary>
            /// The value is computed, so sets and resets do nothing.
            /// </summary>
            public override void SetValue(object component, object value)
            {
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }

        /// <summary>
        /// Ties an edit to an IDisposable lifetime: construction calls BeginEdit and Dispose calls
        /// EndEdit. On this list that opens and closes a HUX group and the refresh lock.
        /// </summary>
        private class EditScope : IDisposable
        {
            private readonly IEditableObject editable;

            public EditScope(IEditableObject editable)
            {
                this.editable = editable;
                this.editable.BeginEdit();
            }

            public void Dispose()
            {
                editable.EndEdit();
            }
        }
    }
}
