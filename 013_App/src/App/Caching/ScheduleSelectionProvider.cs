/*
 * Lets the rest of the application find, select and remove schedule objects within a facility's
 * schedule data. The constructor wraps the data set's work schedules and day patterns in editable
 * binding lists and its table schedules in a TableWorkScheduleCollection. That collection is given
 * ShowTableSchedulesPage, so its undoable add and remove switch to the table schedule page.
 * PageController is assigned after construction; until then, selection and removal do nothing or
 * return false, and VisiblePage reports the work schedule page. Ownership is answered by searching
 * the data set, and selection by switching the page controller to the page that shows the item and
 * asking it to select that item.
 */
using AddInRegistry;
using App.Facility;
using App.ListViews;
using App.Model;
using App.Support2;
using App.ViewStates;
using AutoCompleteProviders;
using Commands;
using Parsing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ScheduleDataSet = Parsing.ModelSchedules;

namespace App.Caching
{
    /// <summary>
    /// This class provides selection and removal over the work schedules, day patterns and table work schedules.
    /// </summary>
    internal sealed class ScheduleSelectionProvider : ISelectionProvider, IDisposable
    {
        #region Constructors

        public ScheduleSelectionProvider(ProjectController controller, ExperimentRunner runner, ScheduleDataSet scheduleData)
        {
            _controller = controller;
            _facility = runner.GetFacilityModel();
            _scheduleData = scheduleData;
            _workSchedules = new EditableBindingList(_scheduleData.GetWorkSchedules(), _controller, _facility);
            _dayPatterns = new EditableBindingList(_scheduleData.GetDayPatterns(), _controller, _facility);
            _tableSchedules = new TableWorkScheduleCollection(_controller, _facility, _scheduleData.GetTableSchedules(), ShowTableSchedulesPage);
        }

        #endregion

        #region Private Member Data

        private ProjectController _controller;
        private FacilityModel _facility;
        private ScheduleDataSet _scheduleData;
        private readonly EditableBindingList _workSchedules;
        private readonly EditableBindingList _dayPatterns;
        private readonly TableWorkScheduleCollection _tableSchedules;
        /// <summary>
        /// Set from outside through PageController and may be null; each use here checks it first.
        /// </summary>
        private ITableEditor _pageController;

        #endregion

        #region Public Properties

        public TableWorkScheduleCollection TableSchedules { get { return _tableSchedules; } }
        public IBindingList WorkScheduleList { get { return _workSchedules; } }
        public IBindingList DayPatternList { get { return _dayPatterns; } }

        public ITableEditor PageController
        {
            get { return _pageController; }
            set { _pageController = value; }
        }

        public PageKind VisiblePage
        {
            get
            {
                if (_pageController != null)
                {
                    return _pageController.VisiblePage;
                }
                return PageKind.WorkSchedules;
            }
        }

        #endregion Public Properties

        /// <summary>
        /// On the work schedule page the answer comes from the page controller's row check. On the
        /// table schedule page only a schedule this context owns may be removed. Any other page, or
        /// no controller, gives false.
        /// </summary>
        internal bool CanRemoveSelected()
        {
            if (_pageController != null)
            {
                if (_pageController.VisiblePage == PageKind.WorkSchedules)
                {
                    return _pageController.CanRemoveRows();
                }
                if (_pageController.VisiblePage == PageKind.TableSchedules)
                {
                    return IsSelectedTableScheduleOwned();
                }
            }
            return false;
        }

        /// <summary>
        /// Owned means the selected item is a TableSchedule whose Parent is the very same object,
        /// by reference, as the collection's SelectionContext; any other parent, or no selection,
        /// gives false.
        /// </summary>
        internal bool IsSelectedTableScheduleOwned()
        {
            if (_pageController?.VisiblePage == PageKind.TableSchedules && TableSchedules.GetSelectedItem() != null)
            {
                var schedule = TableSchedules.GetSelectedItem().Item as Experimentation.TableSchedule;
                if (schedule != null && object.ReferenceEquals(schedule.Parent, TableSchedules.SelectionContext))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same page split as CanRemoveSelected but does not repeat its ownership test; on
        /// any other page nothing happens.
        /// </summary>
        internal void RemoveSelected()
        {
            if (_pageController != null)
            {
                if (_pageController.VisiblePage == PageKind.WorkSchedules)
                {
                    _pageController.RemoveSelectedRows();
                    return;
                }
                if (_pageController.VisiblePage == PageKind.TableSchedules)
                {
                    TableSchedules.DeleteSelectedTableSchedule();
                }
            }
        }

        #region ISelectionProvider Members

        /// <summary>
        /// This provider exposes no selected objects and no property grid context of its own; both
        /// are null.
        /// </summary>
        public IEnumerable<object> SelectedObjects { get { return null; } }

        public PropertyGridContext SelectionContext { get { return null; } }

        public string Description { get { return LocalizedStrings.ScheduleDataViewDescription; } }

        /// <summary>
        /// Each kind is checked by membership: schedules and day patterns directly in the data set,
        /// day and period exceptions inside any work schedule, and work periods inside any day
        /// pattern. Any other type gives false.
        /// </summary>
        public bool OwnsObject(object item)
        {
            if (item is Experimentation.WorkSchedule)
            {
                return _scheduleData.GetWorkSchedules().Contains(item as Experimentation.WorkSchedule);
            }
            if (item is WorkDayException)
            {
                return ((IEnumerable<Experimentation.WorkSchedule>)_scheduleData.GetWorkSchedules()).Any(schedule => schedule.WorkDayExceptions.Contains(item as WorkDayException));
            }
            if (item is WorkPeriodException)
            {
                return ((IEnumerable<Experimentation.WorkSchedule>)_scheduleData.GetWorkSchedules()).Any(schedule => schedule.WorkPeriodExceptions.Contains(item as WorkPeriodException));
            }
            if (item is DayPattern2)
            {
                return _scheduleData.GetDayPatterns().Contains(item as DayPattern2);
            }
            if (item is WorkPeriod)
            {
                foreach (DayPattern2 pattern in _scheduleData.GetDayPatterns())
                {
                    if (pattern.WorkPeriods.Contains(item as WorkPeriod))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Without a page controller nothing can be shown, so false is returned; otherwise the
        /// item's page is made visible before the item is selected on it.
        /// </summary>
        public bool SelectObject(object item, string name)
        {
            if (_pageController == null)
            {
                return false;
            }
            if (item is Experimentation.WorkSchedule)
            {
                _pageController.VisiblePage = PageKind.WorkSchedules;
                _pageController.SelectWorkSchedule(item as Experimentation.WorkSchedule);
                return true;
            }
            // An exception is selected together with the first work schedule that holds it; if no
            // schedule holds it, control falls through to return false.
            if (item is WorkDayException)
            {
                var schedule = ((IEnumerable<Experimentation.WorkSchedule>)_scheduleData.GetWorkSchedules()).FirstOrDefault(s => s.WorkDayExceptions.Contains(item as WorkDayException));
                if (schedule != null)
                {
                    _pageController.VisiblePage = PageKind.WorkSchedules;
                    _pageController.SelectWorkDayException(schedule, item as WorkDayException);
                    return true;
                }
            }
            else if (item is WorkPeriodException)
            {
                var schedule = ((IEnumerable<Experimentation.WorkSchedule>)_scheduleData.GetWorkSchedules()).FirstOrDefault(s => s.WorkPeriodExceptions.Contains(item as WorkPeriodException));
                if (schedule != null)
                {
                    _pageController.VisiblePage = PageKind.WorkSchedules;
                    _pageController.SelectWorkPeriodException(schedule, item as WorkPeriodException);
                    return true;
                }
            }
            else
            {
                if (item is DayPattern2)
                {
                    _pageController.VisiblePage = PageKind.WorkSchedules;
                    _pageController.SelectDayPattern(item as DayPattern2);
                    return true;
                }
                // A work period is selected through the first day pattern whose periods include
                // it; day patterns and work periods both use the work schedule page.
                if (item is WorkPeriod)
                {
                    _pageController.VisiblePage = PageKind.WorkSchedules;
                    _pageController.SelectDayPattern(((IEnumerable<DayPattern2>)_scheduleData.GetDayPatterns()).FirstOrDefault(p => p.WorkPeriods.Contains(item as WorkPeriod)));
                    return true;
                }
                // Table schedules are the only kind shown on the table schedule page.
                if (item is Experimentation.TableSchedule)
                {
                    _pageController.VisiblePage = PageKind.TableSchedules;
                    _pageController.SelectTableWorkSchedule(item as Experimentation.TableSchedule);
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the two editable lists once; later calls stop at the flag.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _workSchedules.Dispose();
            _dayPatterns.Dispose();
            _isDisposed = true;
        }
        private bool _isDisposed;

        #endregion

        /// <summary>
        /// Passed to TableWorkScheduleCollection as its change callback; it does nothing while no
        /// page controller is set.
        /// </summary>
        private void ShowTableSchedulesPage()
        {
            if (PageController != null)
            {
                PageController.VisiblePage = PageKind.TableSchedules;
            }
        }
    }
}
