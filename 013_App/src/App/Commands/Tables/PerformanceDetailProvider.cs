/*
 * Connects an experiment run's statistics rows to a detail table view, saves that view's layout to
 * XML and restores it on load. A layout read by ReadFromXml is held in pendingState until
 * SetDetailState supplies the view, so load and view creation can happen in either order;
 * whichever comes second applies the layout. When saving, a pending layout that was never applied
 * is written in preference to the live view's state, so re-saving before the view exists keeps it.
 * OpenInstanceView moves from a table row to the matching owner row in a Gantt view.
 */
using System.Xml;
using System.Collections.Generic;
using System.ComponentModel;

using Dorvetec.DorvetecEnums;

using Parsing;
using AddInContexts;
using Commands;
using AddInRegistry;
using App.ViewStates;
using App.ListViews;
using App.Model;
using AgentModel;

namespace App.Commands.Tables
{
    internal class PerformanceDetailProvider : ISelectionProvider, IViewPersistable
    {
        /// <summary>
        /// Run whose statistics rows and facility model this provider exposes; the constructor
        /// takes it as targetPlacement.
        /// </summary>
        private ExperimentRunner run;
        private readonly ProjectController controller;
        private IViewStateful2 detailView;
        /// <summary>
        /// Layout read from XML that has not yet been applied to a view; it is non-null only
        /// between ReadFromXml and the moment a view is present.
        /// </summary>
        private DetailLayoutState pendingState;

        public PerformanceDetailProvider(ExperimentRunner targetPlacement, ProjectController controller)
        {
            run = targetPlacement;
            this.controller = controller;
        }

        /// <summary>
        /// Returns the run's statistics collection itself, so the table binds to that BindingList.
        /// </summary>
        public BindingList<TableRow> GetDetailRows()
        {
            return this.run.GetStatisticsCollector();
        }

        /// <summary>
        /// Stores the view and then applies any layout that was read before the view was available.
        /// </summary>
        public void SetDetailState(IViewStateful2 viewable)
        {
            this.detailView = viewable;
            RestorePendingState();
        }

        /// <summary>
        /// Gives the name only for ObjectInstance values; any other type, or null, yields null.
        /// </summary>
        public string GetInstanceName(object obj)
        {
            var target = obj as ObjectInstance;
            if (target != null)
            {
                return target.InstanceName;
            }

            return null;
        }

        /// <summary>
        /// Each lookup step can fail, and a failure ends the method without error: no controller,
        /// an object that is not a TableRow, a null cJS, no matching entry, or cJQ not being a
        /// PlanAndRiskGanttView.
        /// </summary>
        public void OpenInstanceView(object obj)
        {
           if (this.controller == null)
                return;

            var target = obj as TableRow;
            if (target != null)
            {
                var entity = this.controller.GetModelViewContainer().cJS;
                if (entity != null)
                {
                    var fixedNode = entity.FindMatchingEntry(target);
                    if (fixedNode != null)
                    {
                       // The container is fetched again rather than cached, so the view is
                       // whatever the controller holds at click time.
                       var view = this.controller.GetModelViewContainer().cJQ as PlanAndRiskGanttView;
                        if (view != null)
                        {
                            // Shows the planning owner Gantt view before selecting the row in it.
                            controller.ShowModelView(ModelViewType.PlanningOwnerGantt);
                            view.SelectOwnerRow(fixedNode);
                        }
                    }
                }
            }
        }

        #region IDocumentSheet Members
        public IEnumerable<object> SelectedObjects
        {
            get { return null; }
        }

        public PropertyGridContext SelectionContext
        {
            get { return this.run.GetFacilityModel(); }
        }

        public string Description
        {
            get { return null; }
        }

        public bool OwnsObject(object obj)
        {
            return false;
        }

        public bool SelectObject(object obj, string pageName)
        {
            return false;
        }

        /// <summary>
        /// Order matters: an unapplied pending layout wins over the live view, because the view may
        /// hold only default state until RestorePendingState runs.
        /// </summary>
        public void WriteToXml(XmlWriter w, XmlWriteContext c)
        {
            if (this.pendingState != null)
            {
                this.WriteDetail(w, this.pendingState);
            }
            else if (this.detailView != null)
            {
                // A fresh state object is filled by the view; if its layout is blank, nothing is
                // written, so no empty element appears in the file.
                var sd = new DetailLayoutState();
                this.detailView.GetViewState(sd);
                if( sd.HasLayout() )
                {
                    this.WriteDetail(w, sd);
                }
            }
        }

        /// <summary>
        /// The element name written here must match the one ReadFromXml looks for, or saved layouts
        /// will not load.
        /// </summary>
        void WriteDetail(XmlWriter w, DetailLayoutState sd)
        {
            w.WriteStartElement("TargetPerformanceDetail");
            sd.WriteLayout(w);
            w.WriteEndElement();
        }

        /// <summary>
        /// Returns true whenever XmlHelper.A reports the TargetPerformanceDetail element, even when
        /// the layout inside is blank; a blank layout is dropped and leaves any existing
        /// pendingState untouched.
        /// </summary>
        public bool ReadFromXml(XmlReader r, LoadContext p, object o)
        {
            var sd = new DetailLayoutState();
            if (XmlHelper.A(r, "TargetPerformanceDetail", null, _ => sd.ReadLayout(_)))
            {
                if (sd.HasLayout())
                {
                    this.pendingState = sd;
                    RestorePendingState();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clearing pendingState after applying it makes later saves take the view's live state,
        /// including changes the user makes afterwards.
        /// </summary>
        void RestorePendingState()
        {
            if (this.detailView != null  &&  this.pendingState != null)
            {
                this.detailView.RestoreViewState(this.pendingState);
                this.pendingState = null;
            }
        }
        #endregion
    }
}
