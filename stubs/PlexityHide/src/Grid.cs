// Stand-in for the PlexityHide GTP Gantt control library (PlexityHide.GTP), which no registry
// serves: the tree grid on the left of the Gantt, drawn plainly (a header with the column titles,
// then one line per visible row, indented by tree level).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PlexityHide.GTP
{
   /// <summary>
   /// The rows (a tree of GridNode) and columns of the Gantt. Each visible row lines up with a
   /// GanttRow in the time item area.
   /// </summary>
   public class Grid : Control
   {
      internal const int HeaderHeight = 22;
      internal const int DefaultRowHeight = 20;
      private const int Indent = 14;

      public Grid( Gantt gantt )
      {
         Gantt = gantt;
         Columns = new GridColumns( this );
         RootNodes = new GridNodes( this, null );
         GridStructure = new GridStructure( this );
         ScrollbarNodes = new VScrollBar { Dock = DockStyle.Right, Minimum = 0, Maximum = 0 };
         ScrollbarNodes.ValueChanged += ( sender, e ) => Gantt?.RefreshAll();
         Controls.Add( ScrollbarNodes );
         DoubleBuffered = true;
      }

      internal Gantt Gantt { get; }

      public GridColumns Columns { get; }
      public GridNodes RootNodes { get; }
      public GridStructure GridStructure { get; }

      /// <summary>
      /// Scrolls the rows: its Value is the number of visible rows scrolled past the top.
      /// </summary>
      public VScrollBar ScrollbarNodes { get; }

      /// <summary>
      /// Sets each column's DesiredSize to the width that shows its title and values in full.
      /// </summary>
      public void UpdateDesiredSizeInColumns()
      {
         foreach( GridColumn column in Columns )
            column.UpdateDesiredSize();
      }

      public event RowResizeEventHandler OnRowResize;
      public event RowResizeDoneEventHandler OnRowResizeDone;
      public event NodeExpandStatusHandler OnNodeExpandStatus;
      public event UnBindedSortHandler OnUnBindedSort;
      public event BeforeEditEventHandler OnBeforeEditCell;

      /// <summary>
      /// Finds the node whose UserReference is the given object, searching the whole tree.
      /// </summary>
      public GridNode FindGridNodeUserReference( object userReference )
      {
         return AllNodes().FirstOrDefault( n => Equals( n.UserReference, userReference ) );
      }

      internal IEnumerable<GridNode> AllNodes()
      {
         var stack = new Stack<GridNode>( RootNodes.Cast<GridNode>().Reverse() );
         while( stack.Count > 0 )
         {
            var node = stack.Pop();
            yield return node;
            foreach( GridNode sub in node.SubNodes.Cast<GridNode>().Reverse() )
               stack.Push( sub );
         }
      }

      /// <summary>
      /// Visible rows top to bottom: a row shows when it is Visible and all its parents are
      /// expanded.
      /// </summary>
      internal List<GridNode> VisibleNodes()
      {
         var result = new List<GridNode>();
         AddVisible( RootNodes, result );
         return result;
      }

      /// <summary>
      /// The visible rows from the scroll position down, as drawn.
      /// </summary>
      internal List<GridNode> DrawnRows()
      {
         var visible = VisibleNodes();
         int maximum = Math.Max( 0, visible.Count - 1 );
         if( ScrollbarNodes.Maximum != maximum )
            ScrollbarNodes.Maximum = maximum;
         return visible.Skip( Math.Min( ScrollbarNodes.Value, visible.Count ) ).ToList();
      }

      private static void AddVisible( GridNodes nodes, List<GridNode> result )
      {
         foreach( GridNode node in nodes )
         {
            if( !node.Visible )
               continue;
            result.Add( node );
            if( node.Expanded )
               AddVisible( node.SubNodes, result );
         }
      }

      internal void RaiseExpandStatus( GridNode node )
      {
         OnNodeExpandStatus?.Invoke( node );
         Gantt?.RefreshAll();
      }

      internal void RaiseRowResize( GridNode node )
      {
         OnRowResize?.Invoke( this, new RowResizeArgs { GridNode = node } );
         OnRowResizeDone?.Invoke( this, new RowResizeDoneArgs { GridNode = node } );
         Gantt?.RefreshAll();
      }

      /// <summary>
      /// Sorts the root rows by the column: handlers of OnUnBindedSort sort the list; without
      /// one the rows sort by the column's text.
      /// </summary>
      internal void SortBy( GridColumn column, bool descending )
      {
         var list = new ArrayList( RootNodes.Cast<GridNode>().ToList() );
         if( OnUnBindedSort != null )
         {
            OnUnBindedSort( this, new UnBindedSortArgs { aColumn = column, aListToSort = list, descending = descending } );
         }
         else
         {
            list.Sort( Comparer<GridNode>.Create( ( a, b ) =>
               (descending ? -1 : 1) * string.Compare( a.CellValueAsString( column.Index ), b.CellValueAsString( column.Index ), StringComparison.CurrentCulture ) ) );
         }
         RootNodes.Reorder( list.Cast<GridNode>() );
         Gantt?.RefreshAll();
      }

      internal int TopOfRows
      {
         // The header is as tall as the date scale beside it, so rows line up with the time
         // item area.
         get { return Gantt == null ? HeaderHeight : (Gantt.GridProperties.HasHeader ? Gantt.DateScalerHeight : 0); }
      }

      protected override void OnPaint( PaintEventArgs e )
      {
         base.OnPaint( e );
         Graphics g = e.Graphics;
         var properties = Gantt?.GridProperties;
         int x = 0;
         if( properties == null || properties.HasHeader )
         {
            foreach( GridColumn column in Columns )
            {
               var header = new Rectangle( x, 0, column.Width, TopOfRows - 1 );
               using( var brush = new SolidBrush( column.ColumnCell.Layout.HeaderBackgroundGradiantColor ) )
                  g.FillRectangle( brush, header );
               g.DrawRectangle( SystemPens.ControlDark, header );
               TextRenderer.DrawText( g, column.Title ?? string.Empty, Font, header, column.ColumnCell.Layout.FontColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis );
               x += column.Width;
            }
         }

         int y = TopOfRows;
         int rowIndex = 0;
         foreach( GridNode node in GridStructure.DrawnNodes )
         {
            int height = node.Height;
            var row = new Rectangle( 0, y, Width, height );
            Color back = node.RowSelected ? SystemColors.Highlight
               : (properties != null && properties.DrawPyjamas && rowIndex % 2 == 1 ? properties.PyjamasColor : BackColor);
            using( var brush = new SolidBrush( back ) )
               g.FillRectangle( brush, row );

            x = 0;
            for( int i = 0; i < Columns.Count; i++ )
            {
               GridColumn column = Columns[ i ];
               int indent = column.Tree ? node.Level * Indent + Indent : 0;
               if( column.Tree && node.HasSubNodes )
                  TextRenderer.DrawText( g, node.Expanded ? "-" : "+", Font, new Rectangle( x + node.Level * Indent, y, Indent, height ), ForeColor, TextFormatFlags.VerticalCenter );
               Cell cell = node.GetCell( i );
               Color fore = node.RowSelected ? cell.Layout.FontColorSelected : cell.Layout.FontColor;
               TextRenderer.DrawText( g, node.CellValueAsString( i ) ?? string.Empty, cell.Layout.Font ?? Font,
                  new Rectangle( x + indent, y, Math.Max( 0, column.Width - indent ), height ), fore.IsEmpty ? ForeColor : fore,
                  TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine );
               x += column.Width;
            }
            g.DrawLine( SystemPens.ControlLight, 0, y + height - 1, Width, y + height - 1 );
            y += height;
            rowIndex++;
         }
      }

      protected override void OnMouseDown( MouseEventArgs e )
      {
         base.OnMouseDown( e );
         Focus();
         Cell cell = GridStructure.CellFromXY( e.X, e.Y );
         if( cell == null )
            return;

         GridNode node = cell.Node;
         if( cell.Column != null && cell.Column.Tree && node.HasSubNodes && e.X < (node.Level + 1) * Indent + cell.Column.Left )
         {
            node.Expand( !node.Expanded, false );
            return;
         }

         if( (ModifierKeys & Keys.Control) == 0 )
            GridStructure.ClearSelections();
         node.RowSelected = true;
         Gantt?.RaiseGridCellSelectChanged( cell );
         Invalidate();
      }

      protected override void OnClick( EventArgs e )
      {
         base.OnClick( e );
         Gantt?.RaiseGridClick( e );
      }

      protected override void OnDoubleClick( EventArgs e )
      {
         base.OnDoubleClick( e );
         Gantt?.RaiseGridDoubleClick( e );
      }
   }

   /// <summary>
   /// The laid-out view of the grid: columns, rows, the rows drawn, and hit testing.
   /// </summary>
   public class GridStructure
   {
      private readonly Grid grid;

      internal GridStructure( Grid grid )
      {
         this.grid = grid;
      }

      public GridColumns Columns
      {
         get { return grid.Columns; }
      }

      public GridNodes RootNodes
      {
         get { return grid.RootNodes; }
      }

      /// <summary>
      /// The visible rows in drawing order.
      /// </summary>
      public List<GridNode> DrawnNodes
      {
         get { return grid.DrawnRows(); }
      }

      /// <summary>
      /// The first visible row, or null.
      /// </summary>
      public GridNode TopNode
      {
         get { return grid.VisibleNodes().FirstOrDefault(); }
      }

      /// <summary>
      /// The visible row after node, or null after the last.
      /// </summary>
      public GridNode NextNode( GridNode node )
      {
         var nodes = grid.VisibleNodes();
         int index = nodes.IndexOf( node );
         return index >= 0 && index + 1 < nodes.Count ? nodes[ index + 1 ] : null;
      }

      public void ClearSelections()
      {
         foreach( var node in grid.AllNodes() )
            node.RowSelected = false;
         grid.Invalidate();
      }

      /// <summary>
      /// The cell under a point of the grid, or null over the header or empty space.
      /// </summary>
      public Cell CellFromXY( int x, int y )
      {
         GridNode node = NodeFromY( y );
         if( node == null )
            return null;
         int left = 0;
         for( int i = 0; i < grid.Columns.Count; i++ )
         {
            int width = grid.Columns[ i ].Width;
            if( x >= left && x < left + width )
               return node.GetCell( i );
            left += width;
         }
         return null;
      }

      internal GridNode NodeFromY( int y )
      {
         int top = grid.TopOfRows;
         foreach( var node in grid.DrawnRows() )
         {
            if( y >= top && y < top + node.Height )
               return node;
            top += node.Height;
         }
         return null;
      }

      internal int TopOf( GridNode node )
      {
         int top = grid.TopOfRows;
         foreach( var visible in grid.DrawnRows() )
         {
            if( visible == node )
               return top;
            top += visible.Height;
         }
         return -1;
      }
   }

   public class GridColumns : IEnumerable
   {
      private readonly Grid grid;
      private readonly List<GridColumn> columns = new List<GridColumn>();

      internal GridColumns( Grid grid )
      {
         this.grid = grid;
      }

      public int Count
      {
         get { return columns.Count; }
      }

      public GridColumn this[ int index ]
      {
         get { return columns[ index ]; }
      }

      public GridColumn AddNew( CellType cellType )
      {
         var column = new GridColumn( grid, columns.Count );
         columns.Add( column );
         grid.Invalidate();
         return column;
      }

      public void Remove( int index )
      {
         columns.RemoveAt( index );
         for( int i = index; i < columns.Count; i++ )
            columns[ i ].Index = i;
         grid.Invalidate();
      }

      /// <summary>
      /// The widths of all columns added up.
      /// </summary>
      public int SumWidth()
      {
         return columns.Sum( c => c.Width );
      }

      public IEnumerator GetEnumerator()
      {
         return columns.GetEnumerator();
      }
   }

   public class GridColumn
   {
      private readonly Grid grid;

      internal GridColumn( Grid grid, int index )
      {
         this.grid = grid;
         Index = index;
         ColumnCell = new Cell( null, this );
      }

      public int Index { get; internal set; }
      public string Title { get; set; }
      public int Width { get; set; } = 100;
      public bool AllowMove { get; set; } = true;
      public bool SortEnable { get; set; }
      /// <summary>Whether this column draws the tree (indent and expand marks).</summary>
      public bool Tree { get; set; }
      /// <summary>0 unsorted, 1 descending, 2 ascending.</summary>
      public int CurrentSortState { get; set; }
      /// <summary>The header cell; its Layout styles the header.</summary>
      public Cell ColumnCell { get; }

      /// <summary>
      /// The width that shows the title and every value in full, as of the last
      /// Grid.UpdateDesiredSizeInColumns.
      /// </summary>
      public int DesiredSize { get; private set; }

      internal void UpdateDesiredSize()
      {
         var font = grid.Font;
         int widest = TextRenderer.MeasureText( Title ?? string.Empty, font ).Width;
         foreach( var node in grid.AllNodes() )
            widest = Math.Max( widest, TextRenderer.MeasureText( node.CellValueAsString( Index ) ?? string.Empty, font ).Width + (Tree ? (node.Level + 1) * 14 : 0) );
         DesiredSize = widest + 6;
      }

      internal int Left
      {
         get
         {
            int left = 0;
            for( int i = 0; i < Index; i++ )
               left += grid.Columns[ i ].Width;
            return left;
         }
      }

      /// <summary>
      /// Sorts the rows by this column and records the state (1 descending, 2 ascending).
      /// </summary>
      public void Sort( bool descending )
      {
         foreach( GridColumn column in grid.Columns )
            column.CurrentSortState = 0;
         CurrentSortState = descending ? 1 : 2;
         grid.SortBy( this, descending );
      }
   }

   public class GridNodes : IEnumerable
   {
      private readonly Grid grid;
      private readonly GridNode parent;
      internal readonly List<GridNode> nodes = new List<GridNode>();

      internal GridNodes( Grid grid, GridNode parent )
      {
         this.grid = grid;
         this.parent = parent;
      }

      public int Count
      {
         get { return nodes.Count; }
      }

      public GridNode this[ int index ]
      {
         get { return nodes[ index ]; }
      }

      /// <summary>
      /// Adds an empty row at the end.
      /// </summary>
      public GridNode AddNode()
      {
         var node = new GridNode( grid, parent );
         nodes.Add( node );
         grid?.Gantt?.RefreshAll();
         return node;
      }

      /// <summary>
      /// Puts an existing row at the end, taking it from where it was.
      /// </summary>
      public void Add( GridNode node )
      {
         node.ParentNode?.SubNodes.nodes.Remove( node );
         grid?.RootNodes.nodes.Remove( node );
         node.ParentNode = parent;
         nodes.Add( node );
         grid?.Gantt?.RefreshAll();
      }

      public int IndexOf( GridNode node )
      {
         return nodes.IndexOf( node );
      }

      public void Remove( int index )
      {
         if( index < 0 || index >= nodes.Count )
            return;
         nodes[ index ].RowSelected = false;
         nodes.RemoveAt( index );
         grid?.Gantt?.RefreshAll();
      }

      public void Clear()
      {
         nodes.Clear();
         grid?.Gantt?.RefreshAll();
      }

      internal void Reorder( IEnumerable<GridNode> ordered )
      {
         var list = ordered.ToList();
         nodes.Clear();
         nodes.AddRange( list );
      }

      public IEnumerator GetEnumerator()
      {
         return nodes.GetEnumerator();
      }
   }

   /// <summary>
   /// One row of the grid; its GanttRow holds the time items drawn beside it.
   /// </summary>
   public class GridNode
   {
      private readonly Grid grid;
      private readonly List<Cell> cells = new List<Cell>();
      private bool visible = true;

      internal GridNode( Grid grid, GridNode parent )
      {
         this.grid = grid;
         ParentNode = parent;
         SubNodes = new GridNodes( grid, this );
         GanttRow = new GanttRow( this );
      }

      internal Grid Grid
      {
         get { return grid; }
      }

      internal GanttRow GanttRow { get; }

      public GridNode ParentNode { get; internal set; }
      public GridNodes SubNodes { get; }
      public object UserReference { get; set; }
      /// <summary>A height the user chose; 0 means the default height.</summary>
      public int UserRowHeight { get; set; }
      /// <summary>
      /// Whether the rows below show; setting it raises no event (Expand does).
      /// </summary>
      public bool Expanded { get; set; } = true;
      public bool RowSelected { get; set; }

      public bool Visible
      {
         get { return visible; }
         set
         {
            visible = value;
            grid?.Gantt?.RefreshAll();
         }
      }

      public bool HasSubNodes
      {
         get { return SubNodes.Count > 0; }
      }

      internal int Level
      {
         get { return ParentNode == null ? 0 : ParentNode.Level + 1; }
      }

      internal int Height
      {
         get
         {
            if( UserRowHeight > 0 )
               return UserRowHeight;
            int height = Grid.DefaultRowHeight;
            if( GanttRow.IncreaseRowHeightOnCollision )
               height = Math.Max( height, GanttRow.IncreaseRow_SuggestedHeightPerItem * GanttRow.SubColumnsFromCollisionDetect );
            return height;
         }
      }

      /// <summary>
      /// Expands or collapses the row; with recursive, all rows below it too.
      /// </summary>
      public void Expand( bool expand, bool recursive )
      {
         Expanded = expand;
         if( recursive )
         {
            foreach( GridNode sub in SubNodes )
               sub.Expand( expand, true );
         }
         grid?.RaiseExpandStatus( this );
      }

      /// <summary>
      /// Expands the parents so the row shows.
      /// </summary>
      public void MakeSureVisible()
      {
         for( var p = ParentNode; p != null; p = p.ParentNode )
            p.Expanded = true;
         grid?.Gantt?.RefreshAll();
      }

      /// <summary>
      /// The cell of the column, made on first use.
      /// </summary>
      public Cell GetCell( int columnIndex )
      {
         while( cells.Count <= columnIndex )
            cells.Add( new Cell( this, grid != null && cells.Count < grid.Columns.Count ? grid.Columns[ cells.Count ] : null ) );
         return cells[ columnIndex ];
      }

      public string CellValueAsString( int columnIndex )
      {
         if( columnIndex < 0 )
            return null;
         return GetCell( columnIndex ).Content.Value?.ToString();
      }

      /// <summary>
      /// The row's area in grid coordinates; empty when the row is not shown.
      /// </summary>
      public Rectangle Rect()
      {
         int top = grid == null ? -1 : grid.GridStructure.TopOf( this );
         if( top < 0 )
            return Rectangle.Empty;
         return new Rectangle( 0, top, grid.Width, Height );
      }

      public void SetCellLayoutOnAll( CellLayout layout )
      {
         int count = Math.Max( cells.Count, grid == null ? 0 : grid.Columns.Count );
         for( int i = 0; i < count; i++ )
            GetCell( i ).Layout = layout;
      }
   }

   public class Cell
   {
      private CellLayout layout;

      internal Cell( GridNode node, GridColumn column )
      {
         Node = node;
         Column = column;
      }

      public GridNode Node { get; }
      internal GridColumn Column { get; }
      public CellContent Content { get; } = new CellContent();
      public bool Selected { get; set; }

      public CellLayout Layout
      {
         get { return layout ?? (layout = new CellLayout()); }
         set { layout = value; }
      }
   }

   public class CellContent
   {
      public object Value { get; set; }
      public object UserReference { get; set; }
   }

   public class CellLayout
   {
      public string Name { get; set; }
      public Color BackgroundColor { get; set; }
      public bool BackgroundUse { get; set; }
      public Color SelectedColor { get; set; } = SystemColors.Highlight;
      public Color DeSelectedColor { get; set; } = SystemColors.Control;
      /// <summary>A new layout draws in the default control font until one is given.</summary>
      public Font Font { get; set; } = Control.DefaultFont;
      public Color FontColor { get; set; } = SystemColors.ControlText;
      public Color FontColorSelected { get; set; } = SystemColors.HighlightText;
      public Color HeaderBackgroundGradiantColor { get; set; } = SystemColors.Control;
      public StringAlignment VertAlign { get; set; }
   }
}
