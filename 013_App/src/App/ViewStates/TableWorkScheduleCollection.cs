/*
 * Lists a facility's table work schedules for a list view and edits them through the project's
 * undo stack. The constructor wraps the given schedule list in a DescriptorBindingList in direct
 * mode, serves it as the view's items and uses the facility as the selection context. Create and
 * delete first invoke the change callback and then execute an insert or remove command. Each
 * command keeps the same callback and invokes it again whenever it is redone or undone. Copy
 * writes the selected schedule to the clipboard as an XML fragment.
 */
using App.Commands;
using App.Experimentation;
using App.Facility;
using App.ListViews;
using App.Model;
using App.Support2;
using Commands;
using Parsing;
using PropertyGrid;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace App.ViewStates
{
    /// <summary>
    /// This class lists the table work schedules of a model and provides undoable add and remove.
    /// </summary>
    internal sealed class TableWorkScheduleCollection : ListViewBase<Dorvetec.IItemDescriptor>
    {
        private readonly FacilityModel _facility;
        private readonly IBindingList _items;
        /// <summary>
        /// Invoked before create and delete and on each redo or undo; ScheduleSelectionProvider
        /// passes a method that shows the table schedule page.
        /// </summary>
        private readonly Action _onChanged;

        public TableWorkScheduleCollection(ProjectController controller, FacilityModel facility, TableScheduleList tableSchedules, Action onChanged) : base(controller)
        {
            _facility = facility;
            _onChanged = onChanged;
            _items = new DescriptorBindingList(Controller, facility, new IBindingList[] { tableSchedules }, DescriptorBindingList.ListMode.Direct);
        }

        protected override IBindingList ListViewItemsCore
        {
            get { return _items; }
        }

        protected override PropertyGridContext ObjectSelectionContext
        {
            get { return _facility; }
        }

        protected override string XmlViewStateElementName
        {
            get { return "TableWorkSchedules"; }
        }

        public void CreateTableSchedule()
        {
            // The callback runs before the command, so any page switch it makes is done before the
            // list changes.
            _onChanged?.Invoke();
            Controller.GetProjectContext().UndoStack.Execute(new TableScheduleInsertCommand(_facility, null, _onChanged));
        }

        public void DeleteSelectedTableSchedule()
        {
            // Does nothing when no schedule is selected.
            if (GetSelectedItem() != null)
            {
                _onChanged?.Invoke();
                var schedule = GetSelectedItem().Item as TableSchedule;
                GetController().GetProjectContext().UndoStack.Execute(new TableScheduleDeleteCommand(_facility, schedule, _onChanged));
            }
        }

        /// <summary>
        /// Writes the selected schedule as an XML fragment to the clipboard, as the other list
        /// views copy their selected item; does nothing when no schedule is selected.
        /// </summary>
        public void CopySelected()
        {
            var schedule = GetSelectedItem()?.Item as TableSchedule;
            if (schedule == null)
            {
                return;
            }

            using (var stringWriter = new System.IO.StringWriter())
            {
                // The XmlWriter is disposed before the text is read, which flushes its buffered
                // output into the StringWriter; reading earlier could miss content.
                using (var xmlWriter = System.Xml.XmlWriter.Create(stringWriter, global::Parsing.XmlSettings.FragmentWriterSettings))
                {
                    schedule.WriteXml(xmlWriter);
                }

                using (global::App.Memory.IClipboardPayload session = Controller.CreateClipboardTarget.GetSession())
                {
                    session.SetString(stringWriter.ToString());
                }
            }
        }

        /// <summary>
        /// Only items that implement IOwnershipCheck and report being owned by this facility may be
        /// renamed.
        /// </summary>
        public override bool CanRenameItem(Dorvetec.IItemDescriptor item)
        {
            return item.Item is IOwnershipCheck && (item.Item as IOwnershipCheck).IsOwnedBy(_facility);
        }

        public override List<string> AdditionalFieldNames
        {
            // A new list is built on each read, naming Summary as the one additional field.
            get { return new List<string>() { "Summary" }; }
        }

        private class TableScheduleInsertCommand : ListInsertCommand<TableSchedule>, IDisposable
        {
            private Action _onRedoneOrUndone;

            public TableScheduleInsertCommand(FacilityModel facility, TableSchedule schedule, Action onRedoneOrUndone) : base(facility, schedule)
            {
                _onRedoneOrUndone = onRedoneOrUndone;
            }

            /// <summary>
            /// Supplies the facility environment's table schedule list as the list the base command
            /// works on.
            /// </summary>
            protected override BindingList<TableSchedule> GetBindingListUnder(FacilityModel facility)
            {
                return facility.GetEnvironment().GetTableSchedules();
            }

            public override string ToString()
            {
                // Formats the localized text with the schedule's name and its owner's name.
                return string.Format(LocalizedStrings.AddTableWorkSchedule(), GetItem().Name, GetOwner().Name);
            }

            /// <summary>
            /// Lets the owner react after each redo or undo, such as by showing the table schedule
            /// page.
            /// </summary>
            protected override void OnRedidOrUndid()
            {
                _onRedoneOrUndone?.Invoke();
            }

            public void Dispose()
            {
            }
        }

        private class TableScheduleDeleteCommand : ListRemoveCommand<TableSchedule>, IDisposable
        {
            private readonly Action _onRedoneOrUndone;

            public TableScheduleDeleteCommand(FacilityModel facility, TableSchedule schedule, Action onRedoneOrUndone) : base(facility, schedule)
            {
                _onRedoneOrUndone = onRedoneOrUndone;
            }

            /// <summary>
            /// Uses the same environment list as the insert command, so removal and re-insertion on
            /// undo act on one list.
            /// </summary>
            protected override BindingList<TableSchedule> GetBindingListUnder(FacilityModel facility)
            {
                return facility.GetEnvironment().GetTableSchedules();
            }

            public override string ToString()
            {
                return string.Format(LocalizedStrings.RemoveTableWorkSchedule(), GetItem().Name, GetOwner().Name);
            }

            /// <summary>
            /// Invokes the shared callback after each redo or undo, as the insert command does.
            /// </summary>
            protected override void OnRedidOrUndid()
            {
                _onRedoneOrUndone?.Invoke();
            }

            public void Dispose()
            {
            }
        }
    }
}
