// Stand-in for DevExpress XtraGrid: GridControl, which shows a data source through its main view (a grid of rows
// and columns, a banded grid or an explorer of items), with the editors the views use.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid
{
    public class ViewRepositoryCollection : Collection<BaseView>
    {
        private readonly GridControl grid;

        internal ViewRepositoryCollection(GridControl grid)
        {
            this.grid = grid;
        }

        public void AddRange(BaseView[] views)
        {
            foreach (var view in views)
                Add(view);
        }

        protected override void InsertItem(int index, BaseView view)
        {
            base.InsertItem(index, view);
            grid.OnViewRegistered(view);
        }

        protected override void RemoveItem(int index)
        {
            var view = this[index];
            base.RemoveItem(index);
            grid.OnViewRemoved(view);
        }
    }

    public class GridLevelNode
    {
        public string RelationName { get; set; }
        public BaseView LevelTemplate { get; set; }
        public Collection<GridLevelNode> Nodes { get; } = new Collection<GridLevelNode>();
    }

    public class GridLevelTree : GridLevelNode
    {
    }

    public class GridControl : UserControl, ISupportInitialize, ISearchControlClient
    {
        public const int InvalidRowHandle = int.MinValue;
        public const int NewItemRowHandle = int.MinValue + 1;
        public const int AutoFilterRowHandle = int.MinValue + 2;

        private object dataSource;
        private string dataMember = string.Empty;
        private BaseView mainView;
        private ToolTipController toolTipController;
        private int updateCount;

        public GridControl()
        {
            ViewCollection = new ViewRepositoryCollection(this);
            Size = new Size(400, 200);
        }

        public event ViewOperationEventHandler ViewRegistered;
        public event ViewOperationEventHandler ViewRemoved;
        public event EventHandler DataSourceChanged;
        public event KeyEventHandler ProcessGridKey;

        public ViewRepositoryCollection ViewCollection { get; }
        public ViewRepositoryCollection Views => ViewCollection;
        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
        public GridLevelTree LevelTree { get; } = new GridLevelTree();
        public DevExpress.LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new DevExpress.LookAndFeel.UserLookAndFeel(null);
        public bool UseEmbeddedNavigator { get; set; }
        public bool ShowOnlyPredefinedDetails { get; set; }
        public object MenuManager { get; set; }
        public object ExternalRepository { get; set; }
        public DefaultBoolean UseDirectXPaint { get; set; }
        public BaseView FocusedView { get => mainView; set => MainView = value; }
        public BaseView DefaultView => mainView;

        /// <summary>The data source as a list of rows (a DataTable's default view, a list source's list, or the list itself).</summary>
        internal object DataSourceList
        {
            get
            {
                if (dataSource == null)
                    return null;
                return ListBindingHelper.GetList(dataSource, dataMember);
            }
        }

        public object DataSource
        {
            get => dataSource;
            set
            {
                if (ReferenceEquals(dataSource, value))
                    return;
                dataSource = value;
                mainView?.OnDataSourceChanged();
                DataSourceChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string DataMember
        {
            get => dataMember;
            set
            {
                dataMember = value ?? string.Empty;
                mainView?.OnDataSourceChanged();
            }
        }

        public BaseView MainView
        {
            get => mainView;
            set
            {
                if (mainView == value)
                    return;
                if (mainView?.ViewControl != null)
                    Controls.Remove(mainView.ViewControl);
                mainView = value;
                if (mainView == null)
                    return;
                if (!ViewCollection.Contains(mainView))
                    ViewCollection.Add(mainView);
                mainView.Attach(this);
                Controls.Add(mainView.ViewControl);
                AttachToolTips();
            }
        }

        public ToolTipController ToolTipController
        {
            get => toolTipController;
            set
            {
                toolTipController = value;
                AttachToolTips();
            }
        }

        private void AttachToolTips()
        {
            toolTipController?.AttachControl(this);
            if (mainView?.ViewControl != null)
                toolTipController?.AttachControl(mainView.ViewControl);
        }

        public void BeginUpdate()
        {
            updateCount++;
            mainView?.BeginUpdate();
        }

        public void EndUpdate()
        {
            updateCount = Math.Max(0, updateCount - 1);
            mainView?.EndUpdate();
        }

        public void BeginInit() { }

        public void EndInit() { }

        public void ForceInitialize() => mainView?.RefreshData();

        public void RefreshDataSource() => mainView?.OnDataSourceChanged();

        public BaseView GetViewAt(Point point) => mainView;

        public BaseView CreateView(string name) => name == "WinExplorerView" ? (BaseView)new Views.WinExplorer.WinExplorerView() : name == "BandedGridView" ? new Views.BandedGrid.BandedGridView() : new Views.Grid.GridView();

        public bool IsFocused => ContainsFocus;

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (ProcessGridKey != null)
            {
                var args = new KeyEventArgs(keyData);
                ProcessGridKey(this, args);
                if (args.Handled)
                    return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        internal void OnViewRegistered(BaseView view)
        {
            view.GridControl = this;
            ViewRegistered?.Invoke(this, new ViewOperationEventArgs(view));
        }

        internal void OnViewRemoved(BaseView view) => ViewRemoved?.Invoke(this, new ViewOperationEventArgs(view));

        private ISearchControl searchControl;

        public bool IsAttachedToSearchControl => searchControl != null;

        public void SetSearchControl(ISearchControl control) => searchControl = control;

        public SearchControlProviderBase CreateSearchProvider() => new GridSearchProvider();

        /// <summary>Shows only the main view's rows that contain the searched text.</summary>
        public void ApplyFindFilter(SearchInfoBase searchInfo) => (mainView as ColumnView)?.ApplyFindFilter(searchInfo?.SearchText);

        private sealed class GridSearchProvider : SearchControlProviderBase
        {
            protected override SearchInfoBase GetCriteriaInfoCore(SearchControlQueryParamsEventArgs args) => new TextSearchInfo(args.SearchText);
        }

        /// <summary>Exports the main view's rows as comma-separated text.</summary>
        public void ExportToCsv(string path) => (mainView as ColumnView)?.ExportToCsv(path);

        public void ExportToText(string path) => ExportToCsv(path);
    }
}
