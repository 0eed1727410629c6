using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml;
using AddInContexts;
using AddInRegistry;
using App.Commands;
using App.EditHelpers;
using App.ListViews;
using App.Memory;
using App.Model;
using Commands;
using Displays;
using Parsing;
using Dorvetec;
using PropertyGrid;

namespace App.ResourceLogs
{
    /// <summary>
    /// List view of a set of property definitions: a model's properties, or the run properties of
    /// a scripted step. Rows follow the list they were built on.
    /// </summary>
    internal class PropertySource : ListViewBase<IItemDescriptor>
    {
        public readonly BindingList<IItemDescriptor> Items;

        private readonly PropertyGridContext context;

        protected override IBindingList ListViewItemsCore => Items;

        public override List<string> AdditionalFieldNames => new List<string> { "ObjectType", "Description" };

        /// <summary>
        /// The properties of the project's model.
        /// </summary>
        public PropertySource(ProjectController parent, BindingList<PropertyDefinition> properties, ExperimentRunner project)
            : this(parent, properties, (PropertyGridContext)project.GetFacilityModel())
        {
        }

        /// <summary>
        /// Properties owned by another context, such as a scripted step's run properties.
        /// </summary>
        public PropertySource(ProjectController parent, BindingList<PropertyDefinition> properties, PropertyGridContext context)
            : base(parent)
        {
            Items = new DescriptorBindingList(parent, context, new IBindingList[] { properties });
            this.context = context;
        }

        protected override PropertyGridContext ObjectSelectionContext => context;

        public override bool CanRenameItem(IItemDescriptor item)
        {
            return item.Item is IOwnershipCheck && ((IOwnershipCheck)item.Item).IsOwnedBy(context);
        }

        /// <summary>
        /// Cut is offered for a selected property of this context, which cut removes.
        /// </summary>
        public bool CanCut()
        {
            IItemDescriptor item = GetSelectedItem();
            return item?.Item is PropertyDefinition && CanRenameItem(item);
        }

        /// <summary>
        /// Copy is offered for any selected property.
        /// </summary>
        public bool CanCopy()
        {
            return GetSelectedItem()?.Item is PropertyDefinition;
        }

        /// <summary>
        /// Cut: the copy is written first, and the undoable remove follows.
        /// </summary>
        public void A(ISessionProvider sessionProvider)
        {
            CopyToSession(sessionProvider, definition => GetController().GetProjectContext().HUX.Execute(new PropertyListEdit(definition.Owner, definition, false)));
        }

        /// <summary>
        /// Delete: the selected property of this context is removed as cut removes it, undoably.
        /// </summary>
        public void DeleteSelectedProperty()
        {
            if (CanCut() && GetSelectedItem().Item is PropertyDefinition definition)
            {
                GetController().GetProjectContext().HUX.Execute(new PropertyListEdit(definition.Owner, definition, false));
            }
        }

        /// <summary>
        /// Adds a property of the given type after this context's own, undoably.
        /// </summary>
        public void AddProperty(PropertyTypeFactory type)
        {
            GetController().GetProjectContext().HUX.Execute(new AddPropertyAction(GetController(), context.Bw(), type.Create(context)));
        }

        /// <summary>
        /// Whether the selected property of this context can move by offset (-1 up, 1 down): onto
        /// the place of another of the context's own properties, never above those it inherits.
        /// </summary>
        public bool CanMoveSelectedProperty(int offset)
        {
            int index = CanCut() ? context.Bw().IndexOf((PropertyDefinition)GetSelectedItem().Item) + offset : -1;
            return index >= 0 && index < context.Bw().Count && context.Bw()[index].IsOwnedBy(context);
        }

        /// <summary>
        /// Moves the selected property of this context by offset, undoably.
        /// </summary>
        public void MoveSelectedProperty(int offset)
        {
            if (CanMoveSelectedProperty(offset))
            {
                int index = context.Bw().IndexOf((PropertyDefinition)GetSelectedItem().Item);
                GetController().GetProjectContext().HUX.Execute(new PropertyMoveEdit(context.Bw(), index, index + offset));
            }
        }

        /// <summary>
        /// Copy: the selected property's definition goes to the clipboard as its set saves it.
        /// </summary>
        public void a(ISessionProvider sessionProvider)
        {
            CopyToSession(sessionProvider, null);
        }

        private void CopyToSession(ISessionProvider sessionProvider, Action<PropertyDefinition> onCopied)
        {
            if (GetSelectedItem()?.Item is PropertyDefinition definition && definition.Owner != null)
            {
                using (StringWriter stringWriter = new StringWriter())
                {
                    // The writer must be disposed before the StringWriter is read.
                    using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, XmlSettings.FragmentWriterSettings))
                    {
                        definition.Owner.WriteXml(xmlWriter, new XmlWriteContext(), candidate => ReferenceEquals(candidate, definition), false);
                    }
                    using (IClipboardPayload session = sessionProvider.GetSession())
                    {
                        session.SetString(stringWriter.ToString());
                    }
                }
                onCopied?.Invoke(definition);
            }
        }

        /// <summary>
        /// Paste: the properties read from the clipboard XML are added after this context's own,
        /// under their names or, where one is taken, a name not yet used; Undo removes them. A null
        /// clipboard string, other XML or a failing read changes nothing and is only traced.
        /// </summary>
        public void B(ISessionProvider sessionProvider)
        {
            string text;
            using (IClipboardPayload session = sessionProvider.GetSession())
            {
                text = session.GetString();
            }
            PropertyDefinitionSet definitions = context?.Bw();
            if (text == null || definitions == null)
            {
                return;
            }
            try
            {
                using (StringReader stringReader = new StringReader(text))
                {
                    using (XmlReader xmlReader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings))
                    {
                        xmlReader.MoveToContent();
                        ModelReader reader = new ModelReader(GetController().GetServices());
                        ((LoadContext)reader).SetFormat(LoadContext.ExperimentFormat.DQw);
                        int count = definitions.Count;
                        definitions.ReadXml(xmlReader, reader, context as IParentObjectListener, false);
                        for (int i = count; i < definitions.Count; i++)
                        {
                            // Already added by the read: recorded so that Undo removes it.
                            GetController().GetProjectContext().HUX.Record(new PropertyListEdit(definitions, definitions[i], true));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception pasting into properties view. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds (adding) or removes a property of a definition set; Undo does the reverse, putting
        /// a removed property back at its place with the rows' values it had.
        /// </summary>
        private sealed class PropertyListEdit : IUndoableAction
        {
            private readonly PropertyDefinitionSet definitions;
            private readonly PropertyDefinition definition;
            private readonly bool adding;
            private int index;
            private Dictionary<TableRow, App.Expressions2.IPropertyStringSource> values;

            public PropertyListEdit(PropertyDefinitionSet definitions, PropertyDefinition definition, bool adding)
            {
                this.definitions = definitions;
                this.definition = definition;
                this.adding = adding;
                this.index = adding ? definitions.IndexOf(definition) : -1;
            }

            public void Do()
            {
                if (adding)
                    Insert();
                else
                    Remove();
            }

            public void Undo()
            {
                if (adding)
                    Remove();
                else
                    Insert();
            }

            private void Remove()
            {
                index = definitions.IndexOf(definition);
                values = new Dictionary<TableRow, App.Expressions2.IPropertyStringSource>();
                definitions.a(index, values, false);
            }

            private void Insert()
            {
                if (definitions.IndexOf(definition) < 0)
                    definitions.a(Math.Min(index, definitions.Count), definition, values);
            }
        }

        /// <summary>
        /// Moves a property of a definition set to another place and tells the set's definition;
        /// Undo moves it back.
        /// </summary>
        private sealed class PropertyMoveEdit : IUndoableAction
        {
            private readonly PropertyDefinitionSet definitions;
            private readonly int oldIndex;
            private readonly int newIndex;

            public PropertyMoveEdit(PropertyDefinitionSet definitions, int oldIndex, int newIndex)
            {
                this.definitions = definitions;
                this.oldIndex = oldIndex;
                this.newIndex = newIndex;
            }

            public void Do() => Move(oldIndex, newIndex);

            public void Undo() => Move(newIndex, oldIndex);

            private void Move(int from, int to)
            {
                definitions.A(from, to);
                definitions.Owner?.NotifyPropertyMoved(definitions, from, to);
            }

            public override string ToString() => global::App.Support2.LocalizedStrings.MoveProperty();
        }

        /// <summary>
        /// No view state of its own is saved.
        /// </summary>
        protected override string XmlViewStateElementName => null;

        /// <summary>
        /// Adds a property definition at the end of a set of definitions (the model's properties,
        /// the list this view shows), told to the set's definition as an insert; Undo removes it.
        /// </summary>
        internal class AddPropertyAction : IUndoableAction
        {
            private readonly PropertyDefinitionSet definitions;
            private readonly PropertyDefinition property;

            public AddPropertyAction(ProjectController controller, PropertyDefinitionSet definitions, PropertyDefinition property)
            {
                this.definitions = definitions;
                this.property = property;
            }

            public void Do()
            {
                definitions.a(definitions.Count, property, null);
            }

            public void Undo()
            {
                definitions.a(definitions.IndexOf(property), new Dictionary<TableRow, App.Expressions2.IPropertyStringSource>(), false);
            }

            public override string ToString()
            {
                return string.Format(global::App.Support2.LocalizedStrings.AddProperty(), property.Name);
            }
        }
    }
}
