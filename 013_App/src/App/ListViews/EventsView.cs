/*
 * Lists a facility's event definitions for the project controller and changes them through
 * undoable commands on the controller's HUX history. Items wraps the supplied events list in a
 * DescriptorBindingList tied to the facility. Every change to that list goes through
 * AddEventCommand or RemoveEventCommand. Add and delete first check CanModifyEvents, which refuses
 * while any run is busy. Copy writes the selected event as an XML fragment into the session's
 * clipboard payload, and paste reads that text back into a new EventDefinition and records its
 * addition.
 */
using AddInContexts;
using App.Commands;
using App.Elements;
using App.Facility;
using App.FunctionBases;
using App.Memory;
using App.Model;
using Commands;
using ExperimentRunner = AddInRegistry.ExperimentRunner;
using Editing;
using Parsing;
using PropertyGrid;
using Dorvetec;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using App.Support2;

namespace App.ListViews
{
    internal class EventsView : ListViewBase<IItemDescriptor>
    {
        #region Member Variables

        /// <summary>
        /// Descriptors over the events list passed to the constructor; the base view reads them
        /// through ListViewItemsCore.
        /// </summary>
        public readonly BindingList<IItemDescriptor> Items;

        /// <summary>
        /// Facility model taken from the project: the owner for rename and copy checks, the
        /// selection context, and the model whose event list the commands change.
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
                // A new list is built on each read, so changing the returned list has no effect on
                // later reads.
                return new List<String>() { "Description" };
            }
        }
        #endregion

        public EventsView(ProjectController parent, BindingList<EventDefinition> events, ExperimentRunner project) 
            : base(parent)
        {
            // The facility model is passed as the property-grid context, and the events list is
            // the only source list.
            Items = new DescriptorBindingList(parent, 
                (PropertyGridContext)project.GetFacilityModel(), 
                new IBindingList[] { events }, 
                DescriptorBindingList.ListMode.eHo);

            facility = project.GetFacilityModel();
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
            // Only items that can report ownership and are owned by this facility may be renamed;
            // any item without IOwnershipCheck gives false.
            return (item.Item is IOwnershipCheck && (item.Item as IOwnershipCheck).IsOwnedBy(this.facility));
        }

        public override string Description
        {
            get
            {
                return LocalizedStrings.EventView_Description();
            }
        }

        protected override string XmlViewStateElementName
        {
            get
            {
                return "Events";
            }
        }

        private bool CanModifyEvents()
        {
            // Names of runs still busy; a null or empty sequence means events can be changed.
            IEnumerable<String> numerable = GetController().GetBusyRunNames();
            if(numerable != null && numerable.Count() > 0)
            {
                // The error is shown only when the controller's A() returns something, but the
                // change is refused either way.
                if (GetController().A() != null)
                {
                    // Each run name is single-quoted and joined with commas, e.g. runs Base and
                    // Fast give 'Base', 'Fast'.
                    GetController().A().NotifyError(
                        string.Format(
                            LocalizedStrings.Error_ModifyEventListWhileRunningModels(),
                            string.Join(", ", numerable.Select(name => "'" + name + "'"))),
                            
                            false);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Add a new event definition.
        /// </summary>
        public void AddEvent()
        {
            if (this.CanModifyEvents())
            {
                // The new event gets a name unique in the facility, built from the base "Event",
                // and the addition runs through Execute so it can be undone.
                this.aD().GetProjectContext().HUX.Execute(new AddEventCommand(this.aD(), this.facility, new EventDefinition(this.facility.GetUniqueName("Event"), false)));
            }
        }

        public void DeleteSelectedEvent()
        {
            if ((this.CanModifyEvents() ? true : false)) {
                // The busy-run check comes first, so its error appears even when no item is
                // selected and nothing would be removed.
                IItemDescriptor itemDescriptor = this.ad();
                if (itemDescriptor != null) {
                    EventDefinition eventDefinition = itemDescriptor.Item as EventDefinition;
                    this.aD().GetProjectContext().HUX.Execute(new RemoveEventCommand(this.aD(), this.facility, eventDefinition));
                }
            }
        }

        #region Plain Active Members

        public bool CanCopyEvent()
        {
            if (this.ad() != null)
            {
                EventDefinition selectedEvent = this.ad().Item as EventDefinition;

                if (selectedEvent != null)
                {
                    // Only events owned by the base view's SelectionContext can be copied; a
                    // selection of another type or owner gives false.
                    if (selectedEvent.IsOwnedBy(this.SelectionContext))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void CutSelectedEvent(ISessionProvider s)
        {
            // Cut copies first and then removes through RemoveEvent; it does not go through
            // CanModifyEvents.
            this.CopyEvent(s, this.RemoveEvent);
        }

        public bool HasSelectedEvent()
        {
            return (this.ad() != null);
        }

        public void CopySelectedEvent(ISessionProvider s)
        {
            this.CopyEvent(s, null);
        }

        private void CopyEvent(ISessionProvider s, Action<EventDefinition> postCopy)
        {
            if (ad() != null)
            {
                EventDefinition selectedEvent = this.ad().Item as EventDefinition;

                if (selectedEvent != null)
                {
                    using (StringWriter stringWriter = new StringWriter())
                    {
                        // The XmlWriter is closed before the text is read, so all of its buffered
                        // output has reached the StringWriter.
                        using (XmlWriter writer = XmlWriter.Create(stringWriter, XmlSettings.FragmentWriterSettings))
                        {
                            selectedEvent.WriteXml(writer);
                        }
                        using (IClipboardPayload session = s.GetSession())
                        {
                            session.SetString(stringWriter.ToString());
                        }
                    }

                    // postCopy runs only after the clipboard text is set, so a cut whose
                    // serialization throws never reaches the removal.
                    if (postCopy != null)
                    {
                        postCopy(selectedEvent);
                    }
                }
            }
        }

        public void PasteEvent(ISessionProvider s)
        {
            string serializedStructure;
            using (IClipboardPayload session = s.GetSession())
            {
                serializedStructure = session.GetString();
            }
            // A clipboard holding no text does nothing.
            if (serializedStructure != null)
            {
                try
                {
                    using (StringReader stringReader = new StringReader(serializedStructure))
                    {
                        using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stringReader, XmlSettings.ReaderSettings))
                        {
                            xmlReader.MoveToContent();
                            // The reader uses the controller's services and the DQw format, the
                            // same format that element paste sets.
                            LoadContext reader = new LoadContext(GetController().GetServices(), LoadContext.ExperimentFormat.DQw);
                            // The facility is passed as the parent element of the definition being
                            // read; a null result adds nothing.
                            EventDefinition eventDefinition = EventDefinition.ReadEventDefinition(xmlReader, reader, (ElementDefinitionBase)this.facility);
                            if (eventDefinition != null)
                            {
                                // Paste records the add on HUX instead of calling Execute, as
                                // AddEvent does.
                                this.aD().GetProjectContext().HUX.Record(new AddEventCommand(this.aD(), this.facility, eventDefinition), null, null);
                            }
                        }
                    }
                } catch (Exception ex) {
                    // Any failure while reading the clipboard XML is traced with its message and
                    // stack trace and is not rethrown.
                    Trace.TraceError("Exception pasting into events view. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
                }
            }
        }

        private void RemoveEvent(EventDefinition eventDefinition)
        {
            this.aD().GetProjectContext().HUX.Execute(new RemoveEventCommand(this.aD(), this.facility, eventDefinition));
        }
        #endregion

        #region Commands

        /// <summary>
        /// Adds an event definition to the events list; Undo removes it.
        /// </summary>		
        private class AddEventCommand : IUndoableAction
        {
            private ProjectController parent;
            private FacilityModel facility;
            private EventDefinition eventDefinition;
            private int count;
            public AddEventCommand(ProjectController parent, FacilityModel project, EventDefinition eventDefinition)
            {
                this.parent = parent;
                this.facility = project;
                this.count = this.facility.GetEvents().Count;
                this.eventDefinition = eventDefinition;
            }

            public void Do()
            {
                // Adds the definition to the facility's events through B; Undo takes it back out
                // through b.
                this.facility.GetEvents().B(this.eventDefinition);
            }

            public void Undo()
            {
                this.facility.GetEvents().b(this.eventDefinition);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.AddEventDefinition(), this.eventDefinition.Name, this.facility.Name);
            }
        }

        /// <summary>
        /// Removes an event definition from the events list; Undo reinserts it at its former position.
        /// </summary>
        private class RemoveEventCommand : IUndoableAction
        {
            private ProjectController parent;
            private FacilityModel facility;
            private EventDefinition eventDefinition;
            private int index;

            public RemoveEventCommand(ProjectController parent, FacilityModel project, EventDefinition eventDefinition)
            {
                this.parent = parent;
                this.facility = project;
                this.eventDefinition = eventDefinition;
                // The position is taken at construction, while the event is still in the list, so
                // Undo can reinsert it at that same index after Do removes it.
                this.index = this.facility.GetEvents().Cky.IndexOf(this.eventDefinition);
            }

            public void Do()
            {
                this.facility.GetEvents().b(this.eventDefinition);
            }

            public void Undo()
            {
                this.facility.GetEvents().A(this.index, this.eventDefinition);
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveEventDefinition(), this.eventDefinition.Name, this.facility.Name);
            }
        }
        #endregion
    }
}
