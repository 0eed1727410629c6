/*
 * Shows one tab per table, each a TableViewPage bound to a Table2, inside a DevExpress document
 * manager hosted by a DockedViewContainer. Setting TableProvider connects the command dispatcher
 * and registers this view (or ParentView) as the table view. TableAdded, TableChanged and
 * TableRemoved then keep the pages in step with the tables. Pages are found either by their bound
 * table (FindDocument) or by their Name (FindDocumentByName), searching docked documents first and
 * then floating ones. View state is saved as one TableLayout per page plus the document manager's
 * layout XML, and RestoreViewState rebuilds pages that the restored layout loses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking2010.Views;
using DevExpress.XtraBars.Docking2010.Views.Tabbed;
using App.Commands.Tables;
using App.Dashboards;
using App.Editors;
using App.ListViews;
using App.Model;
using App.ResourceLocations;
using App.Tables;
using App.ViewStates;
using Presentation;
using Dorvetec.Subdermal;
using App.Resources;

namespace Timeline
{
	#region class TableView

    /// <summary>
    /// User control representing the Table diagrammer's view, which shows the contents of main tables in the model.
    /// </summary>
    internal class TableView : ResizingUserControl, IItemSelector<Table2>, ITableViewHost
	{
        /// <summary>
        /// When set before TableProvider is assigned, this view is passed to SetTableView in place
        /// of this control; setting it afterwards has no effect on the provider.
        /// </summary>
        public ITableViewHost ParentView = null;

        /// <summary>
        /// Created in InitializeComponent, where it binds popupMenu1 to the SelectTableCategory
        /// command; its Hrm is set once a provider arrives.
        /// </summary>
        CommandBinder commandBinder;

        /// <summary>
        /// The model for this diagrammer view.
        /// </summary>
        private TableSelectionControllerBase tableProvider;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Per-table flags written by SetTableTabVisibility and read by IsDocumentVisible; a table
        /// with no entry counts as visible, and TableRemoved drops the entry.
        /// </summary>
        private readonly Dictionary<Table2, bool> tabVisibility = new Dictionary<Table2, bool>();
        private DevExpress.XtraEditors.LabelControl notificationLabel;
        private DockedViewContainer tabControlViewContainer1;
        private DevExpress.XtraBars.Ribbon.RibbonControl ribbonControl1;
        private PopupMenu popupMenu1;

        /// <summary>
        /// Initializes a new instance of the TableView class.
        /// </summary>
		public TableView()
		{
			this.InitializeComponent();
            if(components == null)
            {
                // InitializeComponent already creates this container, so this only matters if that
                // assignment is ever removed.
                components = new System.ComponentModel.Container();
            }
            // Adding the notifier to components ties OnDisposing to Dispose, which disposes
            // components.
            components.Add(new DisposeNotifier(OnDisposing));

            // Activating a tab reports the page's table to the provider as the selected item.
            tabControlViewContainer1.documentManager.View.DocumentActivated += OnDocumentActivated;
			tabControlViewContainer1.DocumentFilter = IsDocumentVisible;
			// Application.Idle is a static event, so it keeps this control reachable until
			// OnDisposing unsubscribes.
			Application.Idle += OnApplicationIdle;
		}

		/// <summary>
		/// Runs on every idle pass and counts docked and floating documents alike, so a view whose
		/// only pages are floating stays visible; in design mode it is always shown.
		/// </summary>
		private void OnApplicationIdle(object sender, EventArgs args)
		{
            // make this control visible only while it holds pages
            tabControlViewContainer1.Visible = (DesignMode || tabControlViewContainer1.documentManager.View.Documents.Count > 0 || tabControlViewContainer1.documentManager.View.FloatDocuments.Count > 0);
		}

        void OnDisposing(bool disposing)
        {
            // Only a managed dispose unhooks the idle handler.
            if(disposing)
            {
                Application.Idle -= OnApplicationIdle;
            }
        }

        /// <summary>
		/// This property specifies the model which this view will be displaying.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TableSelectionControllerBase TableProvider
        {
            get => tableProvider;
            set
            {
                tableProvider = value;
                // A null provider is stored, but the earlier wiring of command binder,
                // notification text and header button is left in place.
                if(tableProvider != null)
                {
                    // The same dispatcher feeds the command binder and, below, the container's
                    // command host.
                    commandBinder.Hrm = tableProvider.aD().GetCommandDispatcher();
                    // pass this view (or its parent view) as the table view for all tables
                    tableProvider.SetTableView(ParentView ?? this);
                    notificationLabel.Text = tableProvider.EmptyNotification;
                    tabControlViewContainer1.CommandHost = TableProvider.aD().GetCommandDispatcher();
                    tabControlViewContainer1.AddHeaderButton(DorvetecCommand.SelectTableCategory,
                        DevExpress.XtraEditors.Controls.ButtonPredefines.Plus, OnSelectCategoryClicked);
                }
            }
        }


        private void OnSelectCategoryClicked(DorvetecCommand command, Point location, CustomHeaderButtonEventArgs args)
        {
            // Opens the SelectTableCategory menu at the position the header button reports.
            popupMenu1.ShowPopup(location);
        }

        private void OnDocumentActivated(object sender, DocumentEventArgs args)
        {
            // A document whose control is not a TableViewPage leaves table null, so the provider
            // is told to select nothing.
            Table2 table = null;
            if(args.Document.Control != null)
            {
                if(args.Document.Control is TableViewPage page)
                {
                    table = page.TableBinding;
                }
            }
            tableProvider.SelectItem(table);
        }

        /// <summary>
        /// Selects the specified table, and the corresponding tab in this table view.
        /// </summary>
        /// <remarks>
        /// This method does nothing else.  The caller must provide selection for any other
        /// views that should be kept in sync.
        /// 
        /// The caller must also make sure the receiving view does not also make its own calls to SelectItem
        /// to other views.  In other words, any given UI gesture should be recieved by only one view, and
        /// that view should make all of the necessary calls to synchronize other views.
        /// </remarks>
        /// <param name="table">The table whose dedicated tab should be selected.</param>
        public void SelectItem(Table2 table)
		{
			// With no page for the table nothing happens; activation errors are traced and not
			// rethrown.
			BaseDocument document = this.FindDocument(table);
            if(document != null)
            {
                // show the tab page that holds the selected table
                try { tabControlViewContainer1.documentManager.View.Controller.Activate(document); }
                catch(Exception ex)
                {
                    System.Diagnostics.Trace.TraceError($"Exception selecting page control. Message: {ex.Message}. "
                        + $"Stack trace: {ex.StackTrace}");
                }
            }
		}

        public Table2 NextItemAfter(Table2 table)
        {
            return null;
        }

        public void BeginRenameItemInPlace()
        {
        }

        private string GetCaption(Table2 table)
		{
            // TableAdded, TableChanged and RestoreViewState all build captions here, so every tab
            // shows the table name in the same form.
            return CsvEscaping.A(table.Name);
        }

		/// <summary>
		/// Matches by page Name rather than by bound table, so a page left over from a table of the
		/// same name is reused and rebound to the new Table2 object. Example: kind cmG reuses or
		/// creates the page with no image and SuppressTableImport true; kind cmf does the same but
		/// shows the inherited-state image.
		/// </summary>
		public void TableAdded(Table2 table, TableKind kind, TableChangeKind change)
		{
			bool isNew = false;
			TableViewPage page = null;

			// Set at once instead of waiting for the next idle pass, so the new tab is visible
			// immediately.
			tabControlViewContainer1.Visible = true; // make sure the control is visible now that it has a tab (page)

            // find the tab page with a Name property equal to the name of the table that should be displayed
            BaseDocument document = FindDocumentByName(table.Name);
            if(document == null)
			{
				page = new TableViewPage();
				document = tabControlViewContainer1.documentManager.View.AddDocument(page);
                document.Caption = GetCaption(table);
				page.Name = table.Name;
				isNew = true;
			}
			else
			{
				page = document.Control as TableViewPage;
			}
			document.Image = ((kind == TableKind.cmf) ? ImageResources.InheritedStateImage : null);
			page.TableModel = tableProvider;
			page.SuppressTableImport = kind == TableKind.cmf || kind == TableKind.cmG;
			page.TableBinding = table;
			// Only a newly created page with change kind cmH is activated; RestoreViewState
			// re-adds pages with cmg, which never activates them.
			if(isNew && change == TableChangeKind.cmH)
			{
                tabControlViewContainer1.documentManager.View.Controller.Activate(document);
            }
		}

        public void TableChanged(Table2 table)
        {
            BaseDocument document = this.FindDocument(table);
            if(document != null)
            {
                document.Caption = GetCaption(table);
                // Keeping the page Name equal to the table name lets FindDocumentByName and
                // RestoreViewState still find the page after a rename.
                document.Control.Name = table.Name;
            }
        }

        public void TableRemoved(Table2 table)
		{
			BaseDocument document = this.FindDocument(table);
            if(document != null)
            {
                CloseDocument(document);
            }
            // The visibility entry is dropped even when no page was found.
            tabVisibility.Remove(table);
		}

        /// <summary>
        /// Closes and removes the page specified.
        /// </summary>
        /// <param name="document">The page to close and remove.</param>
        void CloseDocument(BaseDocument document)
        {
            if(document != null)
            {
                // Forcing AllowClose to True first lets the controller close a document that was
                // set not to allow closing.
                document.Properties.AllowClose = DevExpress.Utils.DefaultBoolean.True;
                tabControlViewContainer1.documentManager.View.Controller.Close(document);
            }
        }

        #region Private Helper Methods

        /// <summary>
        /// Compares each page's TableBinding with == across docked and then floating documents; any
        /// exception during the search is traced and turns into null, as if no page matched.
        /// </summary>
        BaseDocument FindDocument(Table2 table)
        {
            // find the page that shows the given table
            try
            {
                foreach (BaseDocument document in tabControlViewContainer1.documentManager.View.Documents)
                {
                    if((document.Control as TableViewPage).TableBinding == table)
                    {
                        return document; // stop loop
                    }
                }
                foreach(BaseDocument floating in tabControlViewContainer1.documentManager.View.FloatDocuments)
                {
                    if((floating.Control as TableViewPage).TableBinding == table)
                    {
                        return floating; // stop loop
                    }
                }
            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Exception finding document by table in table view. "
                    + $"Message: {ex.Message}. Stack trace: {ex.StackTrace}");
            }
            return null;
        }

        /// <summary>
        /// Obtains a reference to a table view page given the table Name (property).
        /// </summary>
        /// <param name="name">The Name property of the page to find.</param>
        /// <returns>A BaseDocument that is the tab control view to which that table is assigned, if any.</returns>
        BaseDocument FindDocumentByName(string name)
        {
            // Matches the page control's Name, which TableAdded sets to the table name and
            // TableChanged keeps current.
            try
            {
                foreach(BaseDocument document in tabControlViewContainer1.documentManager.View.Documents)
                {
                    if(document.Control.Name == name)
                    {
                        return document;
                    }
                }
                foreach(BaseDocument floating in tabControlViewContainer1.documentManager.View.FloatDocuments)
                {
                    if(floating.Control.Name == name)
                    {
                        return floating;
                    }
                }
            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Exception finding document by name in table view. "
                    + $"Message: {ex.Message}. Stack trace: {ex.StackTrace}");
            }
            return null;
        }

        /// <summary>
        /// Applies an anonymous method to all pages in the DevExpress tab control.
        /// </summary>
        /// <param name="action">An anonymous method to be applied to every BaseDocument in the view.</param>
        void ForEachDocument(Action<BaseDocument> action)
        {
            // An exception thrown by the action ends the walk, so later documents are skipped, and
            // it is traced instead of propagated.
            try
            {
                foreach(BaseDocument document in tabControlViewContainer1.documentManager.View.Documents)
                {
                    action(document);
                }
                foreach (BaseDocument floating in tabControlViewContainer1.documentManager.View.FloatDocuments)
                {
                    action(floating);
                }
            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Exception executing action on each page in table view. "
                    + $"Message: {ex.Message}. Stack trace: {ex.StackTrace}");
            }
        }
        #endregion

        #region ITableView Members
        public void SetTableTabVisibility(Table2 table, bool visible)
        {
            // The flag is recorded even when the table has no page yet, so IsDocumentVisible
            // applies it once the page is added.
            tabVisibility[table] = visible;
            var document = this.FindDocument(table);
			if (document?.Control is TableViewPage)
			{
				if (document.Control.Visible != visible)
				{
					document.Control.Visible = visible;

					// A floating document has its own form, so its form is shown or hidden rather
					// than a tab group.
					if (document.IsFloating)
					{
						if (visible)
						{
							document.Form.Show();
						}
						else
						{
							document.Form.Hide();
						}
					}
					else
					{
						if (document is Document tabbedDocument)
						{
							// A docked group stays visible while any of its documents is visible;
							// with two tabs both hidden, the group itself is hidden.
							tabbedDocument.Parent.Visible = tabbedDocument.Parent.Items.Any(x => x.IsVisible);
						}
					}
				}
			}
		}

        bool IsDocumentVisible(BaseDocument document)
        {
            bool visible;
            if (tabVisibility.TryGetValue((document.Control as TableViewPage)?.TableBinding, out visible))
            {
                return visible;
            }
            // Tables never passed to SetTableTabVisibility default to visible.
            return true;
        }

        public bool CanRemoveRows(Table2 table)
        {
			var baseDocument = this.FindDocument(table);
            if(baseDocument != null && baseDocument.Control is TableViewPage page)
            {
                // The answer is whatever the page reports from HasUnsavedRows; with no page it is
                // false.
                return page.HasUnsavedRows();
            }
            return false;
		}

		public void RemoveSelectedRows(Table2 table)
        {
			var documentBase = this.FindDocument(table);
			if (documentBase != null && documentBase.Control is TableViewPage page)
			{
				// Delegates to the page's CommitRows; with no page for the table nothing happens.
				page.CommitRows();
			}
		}

        public bool CanInsertRow(Table2 table)
        {
			var documentBase = this.FindDocument(table);
			if (documentBase != null && documentBase.Control is TableViewPage page)
			{
				// Reports the page's HasSelection; false when the table has no page.
				return page.HasSelection();
			}
			return false;
		}

        public void InsertRow(Table2 table)
        {
			var documentBase = this.FindDocument(table);
			if (documentBase != null && documentBase.Control is TableViewPage page)
			{
				// Calls the page's ClearSelection; a table without a page is ignored.
				page.ClearSelection();
			}
		}

        public void SelectRow(Table2 table, TableRow row)
        {
			var documentBase = this.FindDocument(table);
			if (documentBase != null && documentBase.Control is TableViewPage page)
			{
				// Passes the row to the page's ShowDataItems; a table without a page is ignored.
				page.ShowDataItems(row);
			}
		}

        public void GetViewState(LayoutDocument state)
        {
            // One TableLayout per page is appended to state.Tables, docked pages first, then
            // floating ones.
            ForEachDocument(document => {
                TableLayout layout = new TableLayout();
                (document.Control as TableViewPage).SaveViewState(layout);
                state.Tables.Add(layout);
            });
            try
            {
                using(MemoryStream layoutStream = new MemoryStream())
                {
                    tabControlViewContainer1.documentManager.View.SaveLayoutToStream(layoutStream, false);
                    // ToArray copies the whole buffer regardless of the write position, so reading
                    // from a fresh stream starts at the first byte.
                    using(MemoryStream readStream = new MemoryStream(layoutStream.ToArray()))
                    {
                        using(StreamReader reader = new StreamReader(readStream))
                        {
                            state.DevExpressLayoutXml = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // A failed layout save is only traced; the per-page layouts gathered above stay in
                // state.
                System.Diagnostics.Trace.TraceError("Exception getting DevExpress view state in table view. "
                    + $"Message: {ex.Message}. Stack trace: {ex.StackTrace}");
            }
        }

        public void RestoreViewState(LayoutDocument state)
        {
            // restore the layout first, remembering the pages and images that exist before it is applied
            if(!string.IsNullOrWhiteSpace(state.DevExpressLayoutXml))
            {
                // Pages and images are snapshotted by Name before the layout is applied, because
                // the restore can drop documents and images that are needed again below.
                Dictionary<string, Tuple<TableViewPage, Image>> existingPages = new Dictionary<string, Tuple<TableViewPage, Image>>();
                ForEachDocument(document => {
                    TableViewPage page = document.Control as TableViewPage;
                    if(page != null) { existingPages.Add(page.Name, Tuple.Create(page, document.Image));
                    }
                });
                try
                {
                    using(MemoryStream layoutStream = new MemoryStream())
                    {
                        using(StreamWriter writer = new StreamWriter(layoutStream))
                        {
                            writer.Write(state.DevExpressLayoutXml);
                            // Flush pushes the written text into the memory stream before
                            // rewinding it, so RestoreLayoutFromStream reads the whole XML.
                            writer.Flush();
                            layoutStream.Seek(0, SeekOrigin.Begin);
                            tabControlViewContainer1.documentManager.View.RestoreLayoutFromStream(layoutStream, false);
                        }
                    }
                }
                catch(Exception ex) { tableProvider?.aD()?.a(ex); }

                // when the layout left no containers for the known pages, recreate the pages
                if(existingPages.Count > 0)
                {
                    // The rebuild runs only when the tabbed view's root container has no nodes but
                    // documents for known page names still exist.
                    if((tabControlViewContainer1.documentManager.View as DevExpress.XtraBars.Docking2010.Views.Tabbed.TabbedView)?.RootContainer?.Nodes?.Count == 0
                        && tabControlViewContainer1.documentManager.View.Documents.Any(document => existingPages.ContainsKey(document.Control.Name)))
                    {
                        List<Tuple<Table2, TableKind>> tables = new List<Tuple<Table2, TableKind>>();
                        BaseDocument[] documents = tabControlViewContainer1.documentManager.View.Documents.ToArray(),
                            floatingDocuments = tabControlViewContainer1.documentManager.View.FloatDocuments.ToArray();
                        foreach(Document document in documents.Concat(floatingDocuments))
                        {
                            TableViewPage page = (document.Control as TableViewPage);
                            // Only SuppressTableImport is carried over: a suppressing page comes
                            // back as kind cmf, any other as the default kind.
                            tables.Add(Tuple.Create(page.TableBinding, page.SuppressTableImport ? TableKind.cmf : default(TableKind)));
                            CloseDocument(document);
                        }
                        foreach(var entry in tables)
                        {
                            TableAdded(entry.Item1, entry.Item2, TableChangeKind.cmg);
                        }
                        // Returning here skips the per-page layouts and the selected tab further
                        // down.
                        return;
                    }
                }

                // Each snapshotted page either regains its image on the document found by name, or
                // is rebuilt from the snapshot's binding and import setting.
                foreach(KeyValuePair<string, Tuple<TableViewPage, Image>> entry in existingPages)
                {
                    var document = FindDocumentByName(entry.Key);
                    if(document != null)
                    {
                        document.Image = entry.Value.Item2;
                    }
                    else
                    {
                        document = tabControlViewContainer1.documentManager.View.AddDocument(new TableViewPage() { Name = entry.Key,
                            TableModel = tableProvider, SuppressTableImport = entry.Value.Item1.SuppressTableImport, TableBinding = entry.Value.Item1.TableBinding });
                        document.Caption = GetCaption(entry.Value.Item1.TableBinding);
                        document.Image = entry.Value.Item2;
                    }
                }
                // Documents left with no control are gathered first and closed afterwards, so the
                // document collections are not changed while being enumerated.
                List<BaseDocument> orphanedDocuments = new List<BaseDocument>();
                ForEachDocument(document => {
                    if(document.Control == null)
                    {
                        orphanedDocuments.Add(document);
                    }
                });
                orphanedDocuments.ForEach(CloseOrphanedDocument);
            }

            // Runs even when there is no layout XML, matching each saved TableLayout to a page by
            // its name.
            foreach(TableLayout layout in state.Tables)
            {
                var document = FindDocumentByName(layout.GetName());
                if(document != null)
                {
                    (document.Control as TableViewPage).RestoreState(layout);
                }
            }

            if(state.SelectedTable != null)
            {
                // SelectedTable holds a page name, so the lookup is by name.
                var selected = FindDocumentByName(state.SelectedTable);
                if(selected != null)
                {
                    tabControlViewContainer1.documentManager.View.Controller.Activate(selected);
                }
            }
        }

        public void RefreshAllViews()
        {
            // Controls that are not TableViewPage are skipped.
            ForEachDocument(document => {
                TableViewPage page = document.Control as TableViewPage;
                if(page != null)
                {
                    page.RefreshRows();
                }
            });
        }

        public IDisposable BulkDataLoaderFor(Table2 table)
        {
			var document = this.FindDocument(table);
			if (document != null && document.Control is TableViewPage)
			{
				// The caller disposes the returned object to end the page's suspended updates;
				// null comes back when no page exists, which a using statement accepts.
				return (document.Control as TableViewPage).BeginSuspendUpdate();
			}
			return null;
		}

        public string GetFilterOf(Table2 table)
        {
			var document = this.FindDocument(table);
			if (document != null && document.Control is TableViewPage)
			{
				// Returns the page's search text, or null when the table has no page.
				return (document.Control as TableViewPage).GetSearchText();
			}
			return null;
		}

		public System.Collections.IEnumerable GetFilteredRowsOf(Table2 table)
        {
			var document = this.FindDocument(table);
			if (document != null && document.Control is TableViewPage)
			{
				// The rows come from the page's GetRows; null when the table has no page.
				return (document.Control as TableViewPage).GetRows();
			}
			return null;
		}

        public void ShowTableSchemaViewer(BindingList<TableDiagrammer_Table> tables, BindingList<TableDiagrammer_Relation> relations)
        {
            TableSchemaViewer viewer;
            // The progress notification lives only while the viewer is constructed and is disposed
            // before the dialog is shown modally over the parent form.
            using(IProgressReporter progress = tableProvider.aD().A().CreateProgressNotification())
            {
                progress.OnProgress(string.Empty, -1);
                viewer = new TableSchemaViewer(tables, relations);
            }
            viewer.ShowDialog(base.ParentForm);
        }

        #endregion


        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null)
            {
                // Disposing components also disposes the command binder, the popup menu and the
                // dispose notifier added in the constructor.
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Initializes all of the components in this control.
        /// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TableView));
            this.notificationLabel = new DevExpress.XtraEditors.LabelControl();
            this.tabControlViewContainer1 = new DockedViewContainer();
            this.commandBinder = new CommandBinder(this.components);
            this.popupMenu1 = new PopupMenu(this.components);
            this.ribbonControl1 = new DevExpress.XtraBars.Ribbon.RibbonControl();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ribbonControl1)).BeginInit();
            this.SuspendLayout();

            // 
            // notificationLabel
            // 
            this.notificationLabel.Appearance.Options.UseTextOptions = true;
            this.notificationLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            this.notificationLabel.Appearance.TextOptions.VAlignment = VertAlignment.Center;
            this.notificationLabel.Appearance.TextOptions.WordWrap = WordWrap.NoWrap;
            resources.ApplyResources(this.notificationLabel, "notificationLabel");
            this.notificationLabel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.notificationLabel.Name = "notificationLabel";

            // 
            // tabControlViewContainer1
            // 
            resources.ApplyResources(this.tabControlViewContainer1, "tabControlViewContainer1");
            this.tabControlViewContainer1.Name = "tabControlViewContainer1";
            this.tabControlViewContainer1.TabHeaderVisible = true;

            // 
            // popupMenu1
            // 
            this.popupMenu1.Name = "popupMenu1";
            this.popupMenu1.Ribbon = this.ribbonControl1;
            this.commandBinder.A(this.popupMenu1, DorvetecCommand.SelectTableCategory);

            // 
            // ribbonControl1
            // 
            resources.ApplyResources(this.ribbonControl1, "ribbonControl1");
            // 
            // 
            // 
            this.ribbonControl1.ExpandCollapseItem.Id = 0;
            this.ribbonControl1.Items.AddRange(new BarItem[] {
            this.ribbonControl1.ExpandCollapseItem});
            this.ribbonControl1.MaxItemId = 1;
            this.ribbonControl1.Name = "ribbonControl1";

            // 
            // TableView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tabControlViewContainer1);
            this.Controls.Add(this.notificationLabel);
            this.Controls.Add(this.ribbonControl1);
            this.Name = "TableView";
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ribbonControl1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		
		#endregion
        private void CloseOrphanedDocument(BaseDocument document)
        {
            // Used as the ForEach callback in RestoreViewState for documents left with no control.
            CloseDocument(document);
        }
	}
	#endregion
}
