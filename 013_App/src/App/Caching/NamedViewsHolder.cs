/*
 * Keeps the named views for one pivot-grid host and moves layouts between the host, the views and
 * XML. A layout read from XML is held as pendingViewState until a host is attached. Attach then
 * snapshots the host's own layout as defaultViewState, applies the pending layout and adds the
 * time-period column when a subclass asks for it. Adding, capturing and applying views keep
 * host.CurrentNamedViewName in step with the active view. WriteToXml and ReadFromXml store the
 * named views and a layout under an element name chosen by the subclass.
 */
using AddInContexts;
using App.ListViews;
using App.Model;
using App.Support2;
using App.ViewStates;
using Parsing;
using GalteZa;
using GalteZa.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace App.Caching
{
	internal abstract class NamedViewsHolder : ISelectionProvider, IViewPersistable
	{
		private INamedViewHost host;

		private List<NamedView> namedViews;

		/// <summary>
		/// The view that was last added or applied. ActivateNextNamedView cycles onward from it.
		/// </summary>
		private NamedView activeNamedView;

		/// <summary>
		/// A layout read from XML that has not yet been restored to a host. It is cleared once it
		/// has been applied.
		/// </summary>
		private ViewState pendingViewState;

		protected NamedViewsHolder()
		{
		}

		public abstract object SummaryData { get; }

		public abstract string DisplayName { get; }

		/// <summary>
		/// The host must be set first, because RestorePendingViewState does nothing while host is
		/// null.
		/// </summary>
		public void Attach(INamedViewHost viewHost)
		{
			host = viewHost;
			RestorePendingViewState();
			ApplyTimePeriodColumn();
		}

		protected void ApplyTimePeriodColumn()
		{
			// Only adds the TimePeriod bit and leaves the host's other columns as they are.
			if (host != null && ShouldShowTimePeriodColumn())
			{
				NamedView.ColumnVisibilityFlags visibility = host.GetColumnVisibility();
				visibility |= NamedView.ColumnVisibilityFlags.TimePeriod;
				host.SetColumnVisibility(visibility);
			}
		}

		protected abstract bool ShouldShowTimePeriodColumn();

		public abstract string ViewStateXmlElementName { get; }

		public IEnumerable<object> SelectedObjects => null;

		public PropertyGridContext SelectionContext => null;

		public string Description => LocalizedStrings.jQ();

		public bool OwnsObject(object item)
		{
			return false;
		}

		public bool SelectObject(object item, string propertyName)
		{
			return false;
		}

		/// <summary>
		/// Can be null until a view is added or read, because GetOrCreateNamedViews creates the
		/// list on first use.
		/// </summary>
		internal virtual IList<NamedView> GetNamedViews()
		{
			return namedViews;
		}

		private IList<NamedView> GetOrCreateNamedViews()
		{
			if (namedViews == null)
			{
				namedViews = new List<NamedView>();
			}
			return namedViews;
		}

		internal virtual void AddNamedView(string name)
		{
			// Stored visibility applies only to non-experiment views when the host shows exactly
			// the Average column. In that case the new view, whose flags start at 47, captures the
			// layout under those columns. A host showing Average|Minimum (3) instead makes the
			// view store 3.
			bool useStoredVisibility = false;
			if (!IsExperimentView() && host != null && host.GetColumnVisibility() == NamedView.ColumnVisibilityFlags.Average)
			{
				useStoredVisibility = true;
			}
			activeNamedView = new NamedView(name, this, host, useStoredVisibility);
			GetOrCreateNamedViews().Add(activeNamedView);
			host.CurrentNamedViewName = activeNamedView.Name;
		}

		internal void RemoveNamedViewAt(int index)
		{
			IList<NamedView> list = GetOrCreateNamedViews();
			if (index >= 0 && index < list.Count)
			{
				NamedView view = list[index];
				// The names are compared case-insensitively, so a current name that differs only
				// in case is still cleared.
				if (string.Compare(host.CurrentNamedViewName, view.Name, ignoreCase: true) == 0)
				{
					host.CurrentNamedViewName = string.Empty;
				}
				list.RemoveAt(index);
			}
		}

		internal void RenameActiveView(string oldName, string newName)
		{
			// This check is an exact, case-sensitive match, unlike the one used on removal.
			if (host.CurrentNamedViewName == oldName)
			{
				host.CurrentNamedViewName = newName;
			}
		}

		internal virtual void CaptureNamedView(NamedView view)
		{
			// Uses the same rule as AddNamedView for deciding when the stored columns are used.
			bool useStoredVisibility = !IsExperimentView() && host.GetColumnVisibility() == NamedView.ColumnVisibilityFlags.Average;
			view.ApplyTo(host, useStoredVisibility);
			host.CurrentNamedViewName = view.Name;
		}

		internal virtual void ActivateNextNamedView()
		{
			if (namedViews != null && namedViews.Count > 0)
			{
				// IndexOf gives -1 when the active view is null or no longer in the list, so
				// cycling starts at 0. With 3 views and the active one at index 2, next becomes 3
				// and wraps to 0.
				int next = namedViews.IndexOf(activeNamedView) + 1;
				if (next >= namedViews.Count)
				{
					next = 0;
				}
				ApplyNamedView(namedViews[next]);
			}
		}

		internal virtual System.Drawing.Image GetNamedViewImage(NamedView view)
		{
			return null;
		}

		internal virtual void ApplyNamedView(NamedView view)
		{
			if (view != null)
			{
				// Restores the stored layout, then records the columns it produced in the view
				// before adjusting the host. Experiment views always add ScenarioName. Other views
				// drop every experiment-specific column and keep only Average and TimePeriod.
				host.RestoreViewState(view.ViewState);
				view.columnVisibility = host.GetColumnVisibility();
				if (IsExperimentView())
				{
					host.SetColumnVisibility(view.columnVisibility | NamedView.ColumnVisibilityFlags.ScenarioName);
				}
				else
				{
					host.SetColumnVisibility(view.columnVisibility & ~NamedView.ColumnVisibilityFlags.ExperimentSpecificColumns);
				}
				activeNamedView = view;
				host.CurrentNamedViewName = view.Name;
			}
			else
			{
				// A null view returns the host to the layout snapshotted by
				// RestorePendingViewState and clears the current name.
				host.RestoreViewState(defaultViewState);
				host.CurrentNamedViewName = string.Empty;
				ApplyTimePeriodColumn();
			}
		}

		protected virtual bool IsExperimentView()
		{
			return false;
		}

		public void WriteToXml(XmlWriter writer, XmlWriteContext context)
		{
			// A layout still waiting to be restored takes priority over the host's live layout.
			// With neither, nothing is written.
			if (pendingViewState != null)
			{
				WriteViewState(writer, pendingViewState);
			}
			else if (host != null)
			{
				ViewState state = new ViewState();
				host.GetViewState(state);
				WriteViewState(writer, state);
			}
		}

		private void WriteViewState(XmlWriter writer, ViewState state)
		{
			NamedViewWriter namedViewWriter = new NamedViewWriter
			{
				writer = writer
			};
			bool hasNamedViews = namedViews != null && namedViews.Count > 0;
			// With no named views and no layout, the element is left out entirely rather than
			// written empty.
			if (!hasNamedViews && !state.HasLayout())
			{
				return;
			}
			namedViewWriter.writer.WriteStartElement(ViewStateXmlElementName);
			if (hasNamedViews)
			{
				namedViewWriter.writer.WriteStartElement("NamedViews");
				namedViews.ForEach(namedViewWriter.WriteNamedView);
				namedViewWriter.writer.WriteEndElement();
			}
			if (state.HasLayout())
			{
				state.WriteXml(namedViewWriter.writer);
			}
			namedViewWriter.writer.WriteEndElement();
		}

		public bool ReadFromXml(XmlReader reader, LoadContext context, object parent)
		{
			NamedViewReader namedViewReader = new NamedViewReader
			{
				reader = reader,
				owner = this,
				viewState = new ViewState()
			};
			// Returns false when XmlHelper.A reports failure. Child elements go to
			// NamedViewReader.ReadElement.
			if (XmlHelper.A(namedViewReader.reader, ViewStateXmlElementName, (XmlHelper.ElementReadAction)null, new XmlHelper.ElementHandler(namedViewReader.ReadElement)))
			{
				// A blank layout leaves any earlier pending state in place. Otherwise the layout
				// is applied now if a host is attached, or kept until Attach.
				if (namedViewReader.viewState.HasLayout())
				{
					pendingViewState = namedViewReader.viewState;
					RestorePendingViewState();
				}
				return true;
			}
			return false;
		}

		private void RestorePendingViewState()
		{
			if (host != null)
			{
				// Snapshots the host's layout before applying the pending one, so
				// ApplyNamedView(null) can return to it. Each call overwrites the snapshot.
				host.GetViewState(defaultViewState);
				if (pendingViewState != null)
				{
					host.RestoreViewState(pendingViewState);
					pendingViewState = null;
				}
			}
		}

		/// <summary>
		/// Filled in place by host.GetViewState, and starts empty.
		/// </summary>
		private ViewState defaultViewState = new ViewState();

		private sealed class NamedViewWriter
		{
			public XmlWriter writer;

			internal void WriteNamedView(NamedView view)
			{
				view.WriteXml(writer);
			}
		}

		private sealed class NamedViewReader
		{
			public XmlReader reader;

			public NamedViewsHolder owner;

			public ViewState viewState;

			public XmlHelper.ElementHandler namedViewsHandler;

			internal bool ReadElement(XmlReader element)
			{
				// Tries the NamedViews element first, reading each of its children as a NamedView.
				// Anything else is read as the layout. The handler delegate is created once and
				// then reused.
				if (XmlHelper.A(reader, "NamedViews", (XmlHelper.ElementReadAction)null, namedViewsHandler ?? (namedViewsHandler = new XmlHelper.ElementHandler(ReadNamedView))))
				{
					return true;
				}
				return viewState.ReadXml(element);
			}

			internal bool ReadNamedView(XmlReader element)
			{
				// Each view that is read is appended to the owner's list, created if needed. A
				// failed read returns false.
				NamedView view = NamedView.ReadNamedView(reader, owner);
				if (view != null)
				{
					owner.GetOrCreateNamedViews().Add(view);
					return true;
				}
				return false;
			}
		}
	}
}
