/*
 * Shows the facility's lookup tables (UserFunctionTable) through a DescriptorBindingList that
 * wraps the facility's lookup-table collection. Add and remove go through the undo manager. The
 * nested commands derive from ListInsertCommand and ListRemoveCommand, and GetBindingListUnder
 * tells them which collection to use. Copy writes the selected table as an XML fragment into the
 * clipboard session, and cut also removes it through an undoable command. Paste builds its own
 * clipboard LoadContext and registers the loaded table with UndoManager.Record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace App.ListViews
{
    internal class LookupTablesView : global::App.Commands.ListViewBase<global::Dorvetec.IItemDescriptor>
    {
        public LookupTablesView(global::Commands.ProjectController aModelUi, global::AddInRegistry.ExperimentRunner aReferencePointProvider)
            : base(aModelUi)
        {
            this.facility = aReferencePointProvider.GetFacilityModel();
            // The view's items wrap the facility's lookup-table collection, the same collection
            // the nested commands change.
            this.ListItems = new global::App.ListViews.DescriptorBindingList(aModelUi, this.facility, new IBindingList[]
            {
                this.facility.GetLookupTables()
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
                return new List<string>
                {
                    "Description"
                };
            }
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
                return global::App.Support2.LocalizedStrings.LookupTableViewDescription();
            }
        }

        protected override string XmlViewStateElementName
        {
            get
            {
                // Name of the XML element under which this view's state is stored.
                return "LookupTables";
            }
        }

        public void AddTable()
        {
            // The command is given no table, only the facility.
            this.GetApp().GetProjectContext().UndoManager.Execute(new AddTableCommand(this.facility, null));
        }

        public void RemoveSelected()
        {
            if (this.GetSelectedItem() != null)
            {
                // The selected item is read with "as", so a non-table item is passed on as null.
                global::AutoCompleteProviders.UserFunctionTable table = this.GetSelectedItem().Item as global::AutoCompleteProviders.UserFunctionTable;
                this.GetApp().GetProjectContext().UndoManager.Execute(new RemoveTableCommand(this.facility, table));
            }
        }

        public bool CanRemoveSelected()
        {
            if (this.GetSelectedItem() != null)
            {
                global::AutoCompleteProviders.UserFunctionTable table = this.GetSelectedItem().Item as global::AutoCompleteProviders.UserFunctionTable;
                // Only tables owned by the current selection context can be removed.
                if (table != null && table.IsOwnedBy(this.SelectionContext))
                {
                    return true;
                }
            }
            return false;
        }

        public void CutSelected(global::App.Memory.ISessionProvider sessionHandlerManager)
        {
            this.CopyToSession(sessionHandlerManager, new Action<global::AutoCompleteProviders.UserFunctionTable>(this.RemoveItem));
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
        private void CopyToSession(global::App.Memory.ISessionProvider sessionHandlerManager, Action<global::AutoCompleteProviders.UserFunctionTable> onCopied)
        {
            if (this.GetSelectedItem() != null)
            {
                global::AutoCompleteProviders.UserFunctionTable table = this.GetSelectedItem().Item as global::AutoCompleteProviders.UserFunctionTable;
                if (table != null)
                {
                    using (StringWriter stringWriter = new StringWriter())
                    {
                        // The XmlWriter is disposed before the StringWriter is read, so all of its
                        // output is in the string.
                        using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, global::Parsing.XmlSettings.FragmentWriterSettings))
                        {
                            table.WriteXml(xmlWriter);
                        }
                        using (global::App.Memory.IClipboardPayload session = sessionHandlerManager.GetSession())
                        {
                            session.SetString(stringWriter.ToString());
                        }
                    }
                    if (onCopied != null)
                    {
                        onCopied(table);
                    }
                }
            }
        }

        public void PasteItems(global::App.Memory.ISessionProvider aSessionHandlerManager)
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
                        // The load context uses the controller's entity paster and the Clipboard
                        // format, so the table is read as pasted content, not as part of a saved
                        // file.
                        global::AddInContexts.LoadContext context = new global::AddInContexts.LoadContext(GetController().GetEntityPaster(), global::AddInContexts.LoadContext.ExperimentFormat.Clipboard);
                        global::AutoCompleteProviders.UserFunctionTable table = global::AutoCompleteProviders.UserFunctionTable.Load(xmlReader, context, this.facility);
                        // A null result adds nothing.
                        if (table != null)
                        {
                            this.GetApp().GetProjectContext().UndoManager.Record(new AddTableCommand(this.facility, table), null, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is traced and swallowed, and no undo step is recorded.
                Trace.TraceError("Exception pasting into lookup tables view. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }
        }

        private void RemoveItem(global::AutoCompleteProviders.UserFunctionTable anItemDescriptor)
        {
            this.GetApp().GetProjectContext().UndoManager.Execute(new RemoveTableCommand(this.facility, anItemDescriptor));
        }

        public readonly BindingList<global::Dorvetec.IItemDescriptor> ListItems;

        private global::App.Facility.FacilityModel facility;

        private class AddTableCommand : global::App.Commands.ListInsertCommand<global::AutoCompleteProviders.UserFunctionTable>
        {
            public AddTableCommand(global::App.Facility.FacilityModel anOwningBindingList, global::AutoCompleteProviders.UserFunctionTable anItemDescriptor)
                : base(anOwningBindingList, anItemDescriptor)
            {
            }

            /// <summary>
            /// Tells the shared insert command which of the facility's collections to add to.
            /// </summary>
            protected override BindingList<global::AutoCompleteProviders.UserFunctionTable> GetBindingListUnder(global::App.Facility.FacilityModel anOwningEntity)
            {
                return anOwningEntity.GetLookupTables();
            }

            public override string ToString()
            {
                // The message names the table and the owning facility.
                return string.Format(global::App.Support2.LocalizedStrings.AddLookupTable(), this.GetItem().Name, this.GetOwner().Name);
            }
        }

        private class RemoveTableCommand : global::App.Commands.ListRemoveCommand<global::AutoCompleteProviders.UserFunctionTable>
        {
            public RemoveTableCommand(global::App.Facility.FacilityModel anOwningBindingList, global::AutoCompleteProviders.UserFunctionTable anItemDescriptor)
                : base(anOwningBindingList, anItemDescriptor)
            {
            }

            /// <summary>
            /// Tells the shared remove command which of the facility's collections to remove from.
            /// </summary>
            protected override BindingList<global::AutoCompleteProviders.UserFunctionTable> GetBindingListUnder(global::App.Facility.FacilityModel anOwningEntity)
            {
                return anOwningEntity.GetLookupTables();
            }

            public override string ToString()
            {
                // The message names the table and the owning facility.
                return string.Format(global::App.Support2.LocalizedStrings.RemoveLookupTable(), this.GetItem().Name, this.GetOwner().Name);
            }
        }
    }
}
