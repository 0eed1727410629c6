/*
 * Shows the facility's list definitions through a DescriptorBindingList that wraps the facility's
 * lists. Adding from a factory and pasting register an AddListCommand with UndoManager.Record,
 * while removal executes a RemoveListCommand. Copy writes the selected definition as an XML
 * fragment into the clipboard session. Cut does the same and then removes the item through an
 * undoable command. Paste reads that XML back into a definition owned by the facility.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace App.ListViews
{
    internal class ListsView : global::App.Commands.ListViewBase<global::Dorvetec.IItemDescriptor>
    {
        public ListsView(global::Commands.ProjectController aModelUi, global::AddInRegistry.ExperimentRunner aReferencePointProvider)
            : base(aModelUi)
        {
            this.facility = aReferencePointProvider.GetFacilityModel();
            // The view's items wrap the facility's own list collection, the same collection the
            // nested commands add to and remove from.
            this.ListItems = new global::App.ListViews.DescriptorBindingList(aModelUi, this.facility, new IBindingList[]
            {
                this.facility.GetLists()
            });
        }

        protected override IBindingList ListViewItemsCore
        {
            get
            {
                return this.ListItems;
            }
        }

        public override List<string> AdditionalFieldNames
        {
            get
            {
                // Each call returns a new list.
                return new List<string>
                {
                    "ObjectType",
                    "Description"
                };
            }
        }

        public BindingList<global::Dorvetec.IItemDescriptor> GetListItems()
        {
            return this.ListItems;
        }

        protected override global::App.Model.PropertyGridContext ObjectSelectionContext
        {
            get
            {
                return this.facility;
            }
        }

        public override bool CanRenameItem(global::Dorvetec.IItemDescriptor item)
        {
            // Renaming is allowed only for items that implement IOwnershipCheck and are owned by
            // this facility.
            return item.Item is global::PropertyGrid.IOwnershipCheck && (item.Item as global::PropertyGrid.IOwnershipCheck).IsOwnedBy(this.facility);
        }

        public override string Description
        {
            get
            {
                return global::App.Support2.LocalizedStrings.ListViewDescription();
            }
        }

        protected override string XmlViewStateElementName
        {
            get
            {
                // Name of the XML element under which this view's state is stored.
                return "Lists";
            }
        }

        public override bool OwnsObject(object anObject)
        {
            return base.OwnsObject(anObject);
        }

        public void AddFromFactory(ItemFactory aFactory)
        {
            // The factory builds a definition for this facility, which is then added as an
            // undoable step.
            global::App.Properties.ListDefinition item = aFactory(this.facility);
            this.GetApp().GetProjectContext().UndoManager.Record(new AddListCommand(this.facility, item), null, null);
        }

        public void RemoveSelected()
        {
            if (this.GetSelectedItem() != null)
            {
                // The hard cast requires the selected descriptor to wrap a ListDefinition.
                // CanRemoveSelected tests this with "as" instead.
                global::App.Properties.ListDefinition item = (global::App.Properties.ListDefinition)this.GetSelectedItem().Item;
                this.GetApp().GetProjectContext().UndoManager.Execute(new RemoveListCommand(this.facility, item));
            }
        }

        public bool CanRemoveSelected()
        {
            if (this.GetSelectedItem() != null)
            {
                global::App.Properties.ListDefinition item = this.GetSelectedItem().Item as global::App.Properties.ListDefinition;
                // Only definitions owned by the current selection context can be removed.
                if (item != null && item.IsOwnedBy(this.SelectionContext))
                {
                    return true;
                }
            }
            return false;
        }

        public void CutSelected(global::App.Memory.ISessionProvider sessionHandlerManager)
        {
            this.CopyToSession(sessionHandlerManager, new Action<global::App.Properties.ListDefinition>(this.RemoveItem));
        }

        public bool HasSelection()
        {
            return this.GetSelectedItem() != null;
        }

        public void CopySelected(global::App.Memory.ISessionProvider sessionHandlerManager)
        {
            this.CopyToSession(sessionHandlerManager, null);
        }

        /// <summary>
        /// onCopied runs after the clipboard session is disposed, so on cut the removal happens
        /// only after the text has been stored.
        /// </summary>
        private void CopyToSession(global::App.Memory.ISessionProvider sessionHandlerManager, Action<global::App.Properties.ListDefinition> onCopied)
        {
            if (this.GetSelectedItem() != null)
            {
                global::App.Properties.ListDefinition item = this.GetSelectedItem().Item as global::App.Properties.ListDefinition;
                if (item != null)
                {
                    using (StringWriter stringWriter = new StringWriter())
                    {
                        // The XmlWriter is disposed before the StringWriter is read, so all of its
                        // output has been flushed into the string.
                        using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, global::Parsing.XmlSettings.FragmentWriterSettings))
                        {
                            item.WriteXml(xmlWriter, new global::Parsing.XmlWriteContext());
                        }
                        using (global::App.Memory.IClipboardPayload session = sessionHandlerManager.GetSession())
                        {
                            session.SetString(stringWriter.ToString());
                        }
                    }
                    if (onCopied != null)
                    {
                        onCopied(item);
                    }
                }
            }
        }

        public void PasteItems(global::App.Memory.ISessionProvider aSessionHandlerManager, global::AddInContexts.LoadContext aContext)
        {
            string @string;
            using (global::App.Memory.IClipboardPayload session = aSessionHandlerManager.GetSession())
            {
                @string = session.GetString();
            }
            // No text in the session means there is nothing to paste.
            if (@string == null)
            {
                return;
            }
            try
            {
                using (StringReader stringReader = new StringReader(@string))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader, global::Parsing.XmlSettings.ReaderSettings))
                    {
                        // Skips any declaration or whitespace to reach the first element.
                        xmlReader.MoveToContent();
                        // A null result adds nothing.
                        global::App.Properties.ListDefinition item = global::App.Properties.ListPropertyBase.ReadElement(xmlReader, aContext, this.facility);
                        if (item != null)
                        {
                            this.GetApp().GetProjectContext().UndoManager.Record(new AddListCommand(this.facility, item), null, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse failure is traced and swallowed, and no undo step is recorded.
                Trace.TraceError("Exception pasting into lists view. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }
        }

        private void RemoveItem(global::App.Properties.ListDefinition anItemDescriptor)
        {
            this.GetApp().GetProjectContext().UndoManager.Execute(new RemoveListCommand(this.facility, anItemDescriptor));
        }

        public readonly BindingList<global::Dorvetec.IItemDescriptor> ListItems;

        private global::App.Facility.FacilityModel facility;

        /// <summary>
        /// Adds a definition to the facility's lists and removes it on Undo.
        /// </summary>
        public class AddListCommand : global::Commands.IUndoableAction
        {
            public AddListCommand(global::App.Facility.FacilityModel anOwningBindingList, global::App.Properties.ListDefinition anItemDescriptor)
            {
                this.owner = anOwningBindingList;
                this.item = anItemDescriptor;
            }

            public void Do()
            {
                // Do sets the owner before adding. Undo removes the item but leaves its Owner as
                // set.
                this.item.Owner = this.owner;
                this.owner.GetLists().Add(this.item);
            }

            public void Undo()
            {
                this.owner.GetLists().Remove(this.item);
            }

            public override string ToString()
            {
                return string.Format(global::App.Support2.LocalizedStrings.AddList(), this.item.Name, this.owner.Name);
            }

            private global::App.Facility.FacilityModel owner;

            private global::App.Properties.ListDefinition item;
        }

        private class RemoveListCommand : global::Commands.IUndoableAction
        {
            public RemoveListCommand(global::App.Facility.FacilityModel anOwningBindingList, global::App.Properties.ListDefinition anItemDescriptor)
            {
                this.owner = anOwningBindingList;
                this.item = anItemDescriptor;
                // The index is taken at construction, and Undo reinserts the item at that
                // position.
                this.index = anOwningBindingList.GetLists().IndexOf(this.item);
            }

            public void Do()
            {
                // The state from removal is kept so Undo can pass it back to InsertAndNotify.
                this.state = this.owner.GetLists().RemoveAndNotify(this.item);
            }

            public void Undo()
            {
                // The owner is set again before reinsertion, so the restored definition points
                // back to this facility.
                this.item.Owner = this.owner;
                this.owner.GetLists().InsertAndNotify(this.index, this.item, this.state);
                this.state = null;
            }

            public override string ToString()
            {
                return string.Format(global::App.Support2.LocalizedStrings.RemoveList(), this.item.Name, this.owner.Name);
            }

            private global::App.Facility.FacilityModel owner;

            private global::App.Properties.ListDefinition item;

            private int index;

            private object state;
        }

        /// <summary>
        /// Creates a new list definition for the given facility. AddFromFactory uses it.
        /// </summary>
        public delegate global::App.Properties.ListDefinition ItemFactory(global::App.Facility.FacilityModel owner);
    }
}
