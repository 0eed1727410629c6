// Stand-in for DevExpress XtraGrid.Views.BandedGrid: BandedGridView, a grid view whose columns are grouped under
// bands; shown as a grid whose column captions carry their band's caption.
using System.Collections.ObjectModel;
using System.ComponentModel;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Views.BandedGrid
{
    public class BandedGridColumn : GridColumn
    {
        public GridBand OwnerBand { get; internal set; }
        public int RowIndex { get; set; }
        public int ColVIndex { get; set; }
        public bool AutoFillDown { get; set; }
    }

    public class GridBandColumnCollection : Collection<BandedGridColumn>
    {
        private readonly GridBand band;

        internal GridBandColumnCollection(GridBand band)
        {
            this.band = band;
        }

        public void AddRange(BandedGridColumn[] columns)
        {
            foreach (var column in columns)
                Add(column);
        }

        protected override void InsertItem(int index, BandedGridColumn column)
        {
            base.InsertItem(index, column);
            column.OwnerBand = band;
        }
    }

    public class GridBand : Component
    {
        public GridBand()
        {
            Columns = new GridBandColumnCollection(this);
            Children = new GridBandCollection(null);
        }

        public string Name { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;
        public bool Visible { get; set; } = true;
        public int VisibleIndex { get; set; }
        public int Width { get; set; } = 75;
        public int MinWidth { get; set; }
        public object Tag { get; set; }
        public GridBandColumnCollection Columns { get; }
        public GridBandCollection Children { get; }
        public DevExpress.Utils.AppearanceObject AppearanceHeader { get; } = new DevExpress.Utils.AppearanceObject();
        public OptionsBand OptionsBand { get; } = new OptionsBand();
        public FixedStyle Fixed { get; set; }
        public BandedGridView View { get; internal set; }
    }

    public class OptionsBand
    {
        public bool AllowMove { get; set; } = true;
        public bool AllowSize { get; set; } = true;
        public bool AllowHotTrack { get; set; } = true;
        public bool ShowCaption { get; set; } = true;
        public bool FixedWidth { get; set; }
    }

    public class GridBandCollection : Collection<GridBand>
    {
        private readonly BandedGridView view;

        internal GridBandCollection(BandedGridView view)
        {
            this.view = view;
        }

        public void AddRange(GridBand[] bands)
        {
            foreach (var band in bands)
                Add(band);
        }

        public GridBand AddBand(string caption)
        {
            var band = new GridBand { Caption = caption };
            Add(band);
            return band;
        }

        protected override void InsertItem(int index, GridBand band)
        {
            base.InsertItem(index, band);
            band.View = view;
            view?.OnColumnsChanged2();
        }
    }

    public class BandedGridView : GridView
    {
        public BandedGridView()
        {
            Bands = new GridBandCollection(this);
        }

        public BandedGridView(GridControl grid) : this()
        {
            if (grid != null)
                grid.MainView = this;
        }

        public GridBandCollection Bands { get; }
        public int MinBandPanelRowCount { get; set; }
        public int BandPanelRowHeight { get; set; }

        internal override GridColumn CreateColumn() => new BandedGridColumn();

        internal void OnColumnsChanged2() => LayoutChanged();

        internal override string GetHeaderText(GridColumn column)
        {
            var band = (column as BandedGridColumn)?.OwnerBand;
            return band == null || string.IsNullOrEmpty(band.Caption) ? column.Caption : band.Caption + ": " + column.Caption;
        }
    }

    public class AdvBandedGridView : BandedGridView
    {
    }
}
