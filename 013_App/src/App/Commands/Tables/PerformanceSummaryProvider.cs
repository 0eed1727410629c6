/*
 * Connects an experiment run's resource statistics to a summary table view and saves and restores
 * that view's layout as a TargetPerformanceSummary XML element. It has the same deferred-restore
 * scheme as PerformanceDetailProvider: a layout read before the view exists waits in pendingState
 * until SetSummaryState supplies the view. There is no row navigation, and the selection members
 * report nothing.
 */
using System.Xml;
using System.Collections.Generic;
using System.ComponentModel;

using Parsing;
using AddInContexts;
using Commands;
using AddInRegistry;
using App.ViewStates;
using App.ListViews;
using App.Model;

namespace App.Commands.Tables
{
    internal class PerformanceSummaryProvider : ISelectionProvider, IViewPersistable
    {
        private ExperimentRunner run;
        private readonly ProjectController controller;
        private IViewStateful3 summaryView;
        /// <summary>
        /// Layout read from XML but not yet applied; cleared as soon as a view receives it.
        /// </summary>
        private SummaryLayoutState pendingState;

        public PerformanceSummaryProvider(ExperimentRunner targetPlacement, ProjectController controller)
        {
            run = targetPlacement;
            this.controller = controller;
        }

        /// <summary>
        /// Exposes the run's resource statistics list directly as the summary table's rows.
        /// </summary>
        public BindingList<Dorvetec.Containers.TableTargetPerformanceSummaryResult> GetSummaryRows()
        {
            return this.run.GetResourceStatistics();
        }

        /// <summary>
        /// Attaching the view applies any layout loaded earlier.
        /// </summary>
        public void SetSummaryState(IViewStateful3 viewable)
        {
            this.summaryView = viewable;
            RestorePendingState();
        }

        #region IDocumentSheet Members
        public System.Collections.Generic.IEnumerable<object> SelectedObjects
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

        public void WriteToXml(XmlWriter w, XmlWriteContext c)
        {
            // An unapplied loaded layout is saved first, so a project can be re-saved before the
            // summary view is created without losing it.
            if (this.pendingState != null)
            {
                this.WriteSummary(w, this.pendingState);
            }
            else if (this.summaryView != null)
            {
                var sd = new SummaryLayoutState();
                this.summaryView.GetViewState(sd);
                // A blank layout from the view writes nothing rather than an empty element.
                if( sd.HasSummaryLayout() )
                {
                    this.WriteSummary(w, sd);
                }
            }
        }

        void WriteSummary(XmlWriter w, SummaryLayoutState sd)
        {
            w.WriteStartElement("TargetPerformanceSummary");
            sd.WriteSummaryLayout(w);
            w.WriteEndElement();
        }

        /// <summary>
        /// True means the summary element was present; a blank layout inside it is ignored.
        /// </summary>
        public bool ReadFromXml(XmlReader r, LoadContext p, object o)
        {
            var sd = new SummaryLayoutState();
            if (XmlHelper.A(r, "TargetPerformanceSummary", null, _ => sd.ReadSummaryLayout(_)))
            {
                if (sd.HasSummaryLayout())
                {
                    this.pendingState = sd;
                    RestorePendingState();
                }
                return true;
            }
            return false;
        }

        void RestorePendingState()
        {
            // Runs only when both a view and a pending layout exist, then clears the pending
            // layout so it is applied once.
            if (this.summaryView != null  &&  this.pendingState != null)
            {
                this.summaryView.RestoreViewState(this.pendingState);
                this.pendingState = null;
            }
        }
        #endregion
    }
}
