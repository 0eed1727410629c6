/*
 * List view over the model's shared store of path decorators, with clipboard cut, copy and paste.
 * A PathDecoratorBindingList mirrors the store by following its Inserted and Removed events, so
 * the undoable commands' removals and restores appear in the list. Copy writes the selected
 * decorator as an XML fragment through DecoratorSerializer; cut does the same and then runs a
 * removal command. Paste reads the fragment with a reader on the current model, adds the decorator
 * to the store and records a restore command for undo.
 */
using AddInContexts;
using App.Commands;
using App.Drawing;
using App.Memory;
using App.Model2;
using Commands;
using Displays;
using Editing;
using Parsing;
using Presentation;
using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using App.Support2;

namespace App.ResourceLogs
{
    internal class PathDecoratorsView : ListViewBase<Dorvetec.IItemDescriptor>
    {
        /// <summary>
        /// Mirror of the shared store: changes are made on the store, and this list follows its
        /// events.
        /// </summary>
        public readonly BindingList<PathDecorator> DecoratorItems;
        private FreeSpaceSteeringModel model;

        protected override IBindingList ListViewItemsCore
        {
            get { return DecoratorItems; }
        }

        public PathDecoratorsView(ProjectController manager, FreeSpaceSteeringModel model) : base(manager)
        {
            this.model = model;
            DecoratorItems = new PathDecoratorBindingList(this.model);
        }

        public override string Description
        {
            get { return LocalizedStrings.PathDecoratorsViewDescription(); }
        }

        protected override string XmlViewStateElementName { get { return "PathDecorators"; } }

        public bool HasSelectedItem()
        {
            return GetSelectedItem() != null;
        }

        public void CutSelectedDecorator(ISessionProvider clipboard)
        {
            // Cut is a copy followed by an undoable removal of the copied decorator.
            CopyDecorator(clipboard, RemoveDecorator);
        }

        public bool HasSelectedDecorator()
        {
            return GetSelectedItem() != null;
        }

        public void CopySelectedDecorator(ISessionProvider clipboard)
        {
            CopyDecorator(clipboard, null);
        }

        /// <summary>
        /// Does nothing when nothing is selected or the selected item is not a PathDecorator.
        /// afterCopy runs only after the clipboard holds the text.
        /// </summary>
        private void CopyDecorator(ISessionProvider clipboard, Action<PathDecorator> afterCopy)
        {
            if (GetSelectedItem() != null)
            {
                PathDecorator item = GetSelectedItem().Item as PathDecorator;
                if (item != null)
                {
                    using (StringWriter stringWriter = new StringWriter())
                    {
                        // Disposing the XML writer before ToString flushes everything it wrote
                        // into the string writer.
                        using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, XmlSettings.FragmentWriterSettings))
                            DecoratorSerializer.Write(item, xmlWriter);
                        using (IClipboardPayload session = clipboard.GetSession())
                            session.SetString(stringWriter.ToString());
                    }
                    if (afterCopy != null)
                        afterCopy(item);
                }
            }
        }

        public void PasteDecorator(ISessionProvider clipboard)
        {
            string xml;
            using (IClipboardPayload session = clipboard.GetSession())
                xml = session.GetString();
            // A null clipboard string leaves the store and the list unchanged.
            if (xml != null)
            {
                try
                {
                    FreeSpaceSteeringModel pasteContext = GetController().GetProjectContext().GetModel();
                    ModelReader reader = ModelReader.Create(pasteContext);
                    ((LoadContext)reader).SetFormat(LoadContext.ExperimentFormat.Current);
                    DecoratorSerializer.Read(xml, reader, decorator =>
                    {
                        // The decorator enters the store here. In the command recorded next, Undo
                        // removes it and captures its location, and a later Do restores it there.
                        pasteContext.SharedStore.Add(decorator);
                        GetController().GetProjectContext().UndoManager.Execute(new RestorePathDecoratorCommand(model, decorator), null, null);
                    });
                }
                catch (Exception ex)
                {
                    // Any failure while reading or adding is only traced; the paste is dropped
                    // without a message to the user.
                    System.Diagnostics.Trace.TraceError("Exception pasting into path decorators view. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
                }
            }
        }

        private void RemoveDecorator(PathDecorator decorator)
        {
            GetController().GetProjectContext().UndoManager.Execute(new RemovePathDecoratorCommand(model, decorator));
        }

        /// <summary>
        /// The reverse of RemovePathDecoratorCommand. Undo takes the decorator out and remembers
        /// where it was, and Do puts it back there, so Do depends on an earlier Undo having set
        /// location.
        /// </summary>
        internal class RestorePathDecoratorCommand : IUndoableAction
        {
            private FreeSpaceSteeringModel model;
            private PathDecorator pathDecorator;
            private ItemLocation<PathDecorator> location;

            internal RestorePathDecoratorCommand(FreeSpaceSteeringModel model, PathDecorator decorator)
            {
                this.model = model;
                pathDecorator = decorator;
            }

            public void Do()
            {
                model.SharedStore.Restore(location);
            }

            public void Undo()
            {
                location = model.SharedStore.Remove(pathDecorator);
            }

            public override string ToString()
            {
                return LocalizedStrings.AddPathDecorator();
            }
        }

        internal class RemovePathDecoratorCommand : IUndoableAction
        {
            private FreeSpaceSteeringModel model;
            private PathDecorator removePathDecorator;
            private ItemLocation<PathDecorator> location;

            internal RemovePathDecoratorCommand(FreeSpaceSteeringModel model, PathDecorator decorator)
            {
                this.model = model;
                removePathDecorator = decorator;
            }

            public void Do()
            {
                // Remove reports where the decorator was, so Undo can restore it to the same
                // position.
                location = model.SharedStore.Remove(removePathDecorator);
            }

            public void Undo()
            {
                model.SharedStore.Restore(location);
            }

            public override string ToString()
            {
                return LocalizedStrings.RemovePathDecorator();
            }
        }
    }

    /// <summary>
    /// Binding list copy of the shared store: it is filled in store order and kept in step through
    /// the store's events.
    /// </summary>
    internal class PathDecoratorBindingList : BindingList<PathDecorator>
    {
        private PathDecoratorList decorators;

        public PathDecoratorBindingList(FreeSpaceSteeringModel model)
        {
            decorators = model.SharedStore;
            decorators.Inserted += OnInserted;
            decorators.Removed += OnRemoved;
            // The initial fill copies the store in index order, items 0 to 2 for a store of three.
            for (int i = 0; i < decorators.Number; i++)
                Add(decorators.GetAt(i));
        }

        private void OnInserted(object sender, IndexValueEventArgs<PathDecorator> e)
        {
            // An index of -1 means append. Any other index inserts at the store's own position,
            // which keeps both orders the same.
            if (e.GetIndex() == -1)
            {
                Add(e.GetValue());
                return;
            }
            Insert(e.GetIndex(), e.GetValue());
        }

        private void OnRemoved(object sender, ValueEventArgs<PathDecorator> e)
        {
            // Removal is by value, so the list's index for the item doesn't matter.
            Remove(e.GetValue());
        }
    }
}

namespace App.ResourceLogs
{
    /// <summary>
    /// A path decorator as an XML fragment on the clipboard: written in the clipboard mode and read
    /// back through the decorator's own reader.
    /// </summary>
    internal static class DecoratorSerializer
    {
        public static void Write(PathDecorator decorator, XmlWriter writer)
        {
            // The same clipboard-mode write serves both the clipboard and CloneDecorator.
            decorator.WriteXml(writer, new ModelWriter(XmlWriteContext.XmlWriteModes.Clipboard));
        }

        /// <summary>Hands the decorator the text holds to the callback; text that holds none calls nothing.</summary>
        public static void Read(string xml, ModelReader loadContext, Action<PathDecorator> callback)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), XmlSettings.ReaderSettings))
            {
                // Moves to the root element before the decorator parses it.
                reader.MoveToContent();
                PathDecorator decorator = PathDecorator.FromXml(reader, loadContext);
                if (decorator != null)
                    callback(decorator);
            }
        }

        /// <summary>
        /// A copy of the decorator made in the given services, as its XML read back there; the copy
        /// keeps the decorator's id.
        /// </summary>
        public static PathDecorator CloneDecorator(PathDecorator decorator, AgentStatistics.ModelContext services)
        {
            PathDecorator clone = null;
            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, XmlSettings.FragmentWriterSettings))
                    Write(decorator, xmlWriter);
                // The callback stores the copy; clone stays null when the text yields no
                // decorator.
                Read(stringWriter.ToString(), new ModelReader(services), copy => clone = copy);
            }
            return clone;
        }
    }
}
