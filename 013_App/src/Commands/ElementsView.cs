/*
 * Lists the elements of a project's facility model and changes them through undoable commands on
 * the controller's HUX history. Items wraps the facility's Elements3 list in a
 * DescriptorBindingList. Add and paste build the element first and then record an
 * AddElementCommand for it, while delete and cut execute a RemoveElementCommand. Both commands
 * take an element out through RemoveElementForRestore and put it back through
 * RestoreRemovedElement, holding the returned handle in between. Copy writes the selected element
 * as an XML fragment into the session's clipboard payload, and paste reads that text back.
 */
using App.Commands;
using App.Elements;
using App.Facility;
using App.ListViews;
using App.Memory;
using App.Model;
using AddInContexts;
using Displays;
using Editing;
using Parsing;
using PropertyGrid;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml;
using App.Support2;
using ExperimentRunner = AddInRegistry.ExperimentRunner;

namespace Commands
{
    /// <summary>
    /// This is a view for displaying the elements within a project.
    /// </summary>
    internal class ElementsView : ListViewBase<IItemDescriptor>
    {
        #region Member Variables

        public readonly BindingList<IItemDescriptor> Items;

        /// <summary>
        /// The project context.
        /// </summary>
        private readonly ExperimentRunner project;

        /// <summary>
        /// Facility model of the project: the owner for rename checks, the selection context, and
        /// the model that elements are added to and removed from.
        /// </summary>
        private FacilityModel facility;

        #endregion

        #region Properties

        protected override IBindingList ListViewItemsCore
        {
            get
            {
                return this.Items;
            }
        }

        public override List<String> AdditionalFieldNames
        {
            get
            {
                return new List<String>() { "ObjectType", "Description" };
            }
        }

        #endregion

        public ElementsView(ProjectController parent, ExperimentRunner project) : base(parent)
        {
            this.project = project;
            this.Items = new DescriptorBindingList(parent, (PropertyGridContext)project.GetFacilityModel(), new IBindingList[] { project.GetFacilityModel().Elements3 });
            this.facility = project.GetFacilityModel();
        }

        protected override PropertyGridContext ObjectSelectionContext
        {
            get
            {
                return this.facility;
            }
        }

        public override bool CanRenameItem(IItemDescriptor item)
        {
            return (item.Item is IOwnershipCheck && (item.Item as IOwnershipCheck).IsOwnedBy(this.facility));
        }

        public override string Description
        {
            get
            {
                return LocalizedStrings.ElementViewDescription();
            }
        }

        protected override string XmlViewStateElementName
        {
            get
            {
                return "Elements";
            }
        }

        protected override bool SelectWhenAdded(IItemDescriptor descriptor)
        {
            if (descriptor.Item is Element element)
            {
                // Elements created automatically are not selected when they appear; any other item
                // falls back to the base rule.
                return !element.AutoCreated;
            }

            return base.SelectWhenAdded(descriptor);
        }

        protected override bool DoGlobalSelection
        {
            get
            {
                // Global selection is off while the project is run-locked; with no project the
                // base setting applies.
                return (this.project?.IsRunLocked() ?? false) ? false : base.DoGlobalSelection;
            }
        }

        /// <summary>
        /// Create and add a new element to the project 
        /// </summary>
        /// <param name="elementType">the element type of new element.</param>
        public void AddElement(ElementDefinitionBase elementType)
        {
            Element newElement;

            // The element is created inside the controller's selection batch, which ends before
            // the command is recorded.
            using (GetController().BeginSelectionBatch())
            {
                // Created public, with a name made unique from the element type's name.
                newElement = this.facility.A(elementType, this.facility.GetUniqueName(elementType.Name), ElementScope.Public, false);
            }

            // Recorded rather than executed: Do uses a handle that only Undo sets, so the creation
            // above is the first step and Do repeats it only after an undo.
            GetController().g().HUX.Record(new AddElementCommand(this.facility, newElement), null, null);
        }

        public bool CanDeleteSelectedElement()
        {
            if (this.aD().GetCurrentObject() is Element element)
            {
                // An auto-created element is deletable only when it has no owner; an auto-created
                // element with an owner gives false whatever the selection context.
                if (!element.AutoCreated || element.Owner == null)
                {
                    return element.IsOwnedBy(this.SelectionContext);
                }
            }

            return false;
        }

        /// <summary>
        /// This removes the current element 
        /// (this can only be invoked if CanDeleteSelectedElement is true).
        /// </summary>
        public void DeleteSelectedElement()
        {
            if (this.aD().GetCurrentObject() is Element element)
            {
                // The check is repeated here, so calling this method when the check fails does
                // nothing.
                if (this.CanDeleteSelectedElement())
                {
                    this.aD().GetProjectContext().HUX.Execute(new RemoveElementCommand(this.aD().ActiveRun.GetFacilityModel(), element));

                    // If the current object gets deleted, select the project instead.
                    if ((this.aD().GetCurrentObject() == element))
                    {
                        this.aD().A((IGridObject)null, (PropertyGridContext)null, default(bool?));
                    }
                }
            }
        }

        public bool HasOwnedSelection()
        {
            // False when the current object is null or is not an Element.
            return (this.aD().GetCurrentObject() as Element)?.IsOwnedBy(this.SelectionContext) ?? false;
        }

        public bool CanCopyElement()
        {
            // Copying needs a selected item that is an Element owned by the selection context.
            if (this.ad() != null
                && this.ad().Item is Element element
                && element.IsOwnedBy(this.SelectionContext))
            {
                    return true;
            }

            return false;
        }

        public void CutSelectedElement(ISessionProvider sessionProvider)
        {
            // Cut copies and then removes through RemoveElement, which executes a
            // RemoveElementCommand; the delete checks are not applied.
            this.CopyElement(sessionProvider, this.RemoveElement);
        }

        public bool HasSelectedElement()
        {
            return this.ad() != null;
        }

        public void CopySelectedElement(ISessionProvider sessionProvider)
        {
            this.CopyElement(sessionProvider, null);
        }

        private void CopyElement(ISessionProvider sessionProvider, Action<Element> postCopy)
        {
            if (this.ad() != null)
            {
                if (this.ad().Item is Element element)
                {
                    using StringWriter stringWriter = new StringWriter();
                    // The XmlWriter is closed before ToString is called, so its buffered output is
                    // in the StringWriter when the clipboard is set.
                    using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, XmlSettings.FragmentWriterSettings))
                    {
                        element.WriteElementXml(xmlWriter, new XmlWriteContext());
                    }

                    using (IClipboardPayload session = sessionProvider.GetSession())
                    {
                        session.SetString(stringWriter.ToString());
                    }

                    // Runs only after the clipboard is written, so a failed write never reaches
                    // the removal step of a cut.
                    postCopy?.Invoke(element);
                }
            }
        }

        public void PasteElement(ISessionProvider sessionProvider)
        {
            // The long-operation notice lasts for the whole paste; with no controller or host
            // window the using statement gets null and does nothing.
            using (this.aD()?.GetHostWindow()?.NotifyInLongOperation())
            {
                String serializedStructure;

                using (IClipboardPayload session = sessionProvider.GetSession())
                {
                    serializedStructure = session.GetString();
                }

                if (serializedStructure != null)
                {
                    try
                    {
                        using (StringReader stringReader = new StringReader(serializedStructure))
                        {
                            using (XmlReader xmlReader = XmlReader.Create(stringReader, XmlSettings.ReaderSettings))
                            {
                                xmlReader.MoveToContent();

                                // The model reader is built on the controller's services and set
                                // to the DQw format before the element is read.
                                ModelReader reader = new ModelReader(this.aD().GetServices());
                                ((LoadContext)reader).SetFormat(LoadContext.ExperimentFormat.DQw);

                                // The facility is given as the element's context; a null result
                                // records nothing.
                                Element el = Element.CreateFromXml(xmlReader,
                                    reader,
                                    this.facility,
                                    GetController().GetServices());

                                if (el != null)
                                {
                                    this.aD().GetProjectContext().HUX.Record(new AddElementCommand(this.facility, el), null, null);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Parse or load failures are traced with their message and stack trace and
                        // are not rethrown.
                        Trace.TraceError("Exception pasting into elements view. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
                    }
                }
            }
        }

        private void RemoveElement(Element element)
        {
            this.aD().GetProjectContext().HUX.Execute(new RemoveElementCommand(this.facility, element));
        }

        // The clipboard commands under the names the project controller calls them by, in the
        // order of its cut, copy and paste handlers: cutting needs an owned selected element,
        // copying any selected element.
        public bool J() => this.CanCopyElement();

        public bool j() => this.HasSelectedElement();

        public void A(ISessionProvider sessionProvider) => this.CutSelectedElement(sessionProvider);

        public void a(ISessionProvider sessionProvider) => this.CopySelectedElement(sessionProvider);

        public void B(ISessionProvider sessionProvider) => this.PasteElement(sessionProvider);

        /// <summary>
        /// Undo-history entry for an element that was added before the command was recorded: Undo
        /// takes the element out and keeps the handle, and Do puts it back and drops the handle.
        /// </summary>
        private class AddElementCommand : IUndoableAction, IDisposable
        {
            #region Member Variables

            private FacilityModel context;

            private Element element;

            /// <summary>
            /// Non-null only between an Undo and the next Do, while the element is out of the
            /// facility.
            /// </summary>
            private FacilityModel.ElementHandle handle;

            #endregion
            public AddElementCommand(FacilityModel context, Element el)
            {
                this.context = context;

                this.element = el;
            }

            public void Do()
            {
                this.context.RestoreRemovedElement(this.handle);
                this.handle = null;
            }

            public void Undo()
            {
                this.handle = this.context.RemoveElementForRestore(this.element);
            }

            /// <summary>
            /// A command dropped while holding a removed element calls DoneWithObjects on its
            /// handle; after Do the handle is null and nothing is released.
            /// </summary>
            public void Dispose()
            {
                if (this.handle != null)
                {
                    this.handle.DoneWithObjects();
                    this.handle = null;
                }
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.AddElement(), this.element.definition.Name, this.element.Name, this.context.Name);
            }
        }

        /// <summary>
        /// Mirror of AddElementCommand: Do takes the element out and keeps the handle, and Undo
        /// restores the element and clears the handle.
        /// </summary>
        private class RemoveElementCommand : IUndoableAction, IDisposable
        {
            #region Member Variables

            private FacilityModel context;

            private Element element;

            /// <summary>
            /// Set by Do and cleared by Undo; a non-null handle means this command currently holds
            /// the element removed.
            /// </summary>
            private FacilityModel.ElementHandle handle;

            #endregion
            public RemoveElementCommand(FacilityModel context, Element el)
            {
                this.context = context;

                this.element = el;
            }

            public void Do()
            {
                this.handle = this.context.RemoveElementForRestore(this.element);
            }

            public void Undo()
            {
                this.context.RestoreRemovedElement(this.handle);
                this.handle = null;
            }

            public void Dispose()
            {
                // Releases the handle only when the command is dropped with the element still
                // removed, for example after a Do with no later Undo.
                if (this.handle != null)
                {
                    this.handle.DoneWithObjects();
                    this.handle = null;
                }
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveElement(), this.element.definition.Name, this.element.Name, this.context.Name);
            }
        }
    }
}
