// Stand-in for the PlexityHide GTP Gantt control library (PlexityHide.GTP), which no registry
// serves: the Gantt control itself. It is a UserControl with the row grid on the left and, on the
// right, a date scale over the time item area, which draws each row's time items as plain bars
// and lets the mouse select, move and create them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace PlexityHide.GTP
{
   public class Gantt : UserControl
   {
      private readonly Panel timePanel;
      private TimeItem movingItem;
      private DateTime movingStart;
      private DateTime movingStop;
      private int movingFromX;
      private TimeItem creatingItem;
      private bool createMode;

      public Gantt()
      {
         Grid = new Grid( this ) { Dock = DockStyle.Left, Width = 150 };
         Splitter = new Splitter { Dock = DockStyle.Left };
         DateScaler = new DateScaler( this ) { Dock = DockStyle.Top, Height = 40 };
         TimeItemArea = new OffscreenDraw( this ) { Dock = DockStyle.Fill };
         timePanel = new Panel { Dock = DockStyle.Fill };
         timePanel.Controls.Add( TimeItemArea );
         timePanel.Controls.Add( DateScaler );
         Controls.Add( timePanel );
         Controls.Add( Splitter );
         Controls.Add( Grid );

         DateScalerProperties = new DateScalerProperties( this );
         GridProperties = new GridProperties( this );
         TimeItemLinks = new TimeItemLinks( this );
         WireTimeItemArea();
         DateScaler.MouseWheel += ( sender, e ) => OnDateScalerMouseWheel?.Invoke( sender, e );
      }

      public Grid Grid { get; }
      public Splitter Splitter { get; }
      public DateScaler DateScaler { get; }
      public OffscreenDraw TimeItemArea { get; }
      public DateScalerProperties DateScalerProperties { get; }
      public GridProperties GridProperties { get; }
      public TimeItemLinks TimeItemLinks { get; }
      public List<TimeItemLayout> TimeItemLayouts { get; } = new List<TimeItemLayout>();
      public List<TimeItemTextLayout> TimeItemTextLayouts { get; } = new List<TimeItemTextLayout>();
      public ImageList ImageList { get; set; }

      public int GridWidth
      {
         get { return Grid.Width; }
         set { Grid.Width = value; }
      }

      public int DateScalerHeight
      {
         get { return DateScaler.Height; }
         set
         {
            DateScaler.Height = value;
            Grid.Invalidate();
         }
      }

      public ContextMenuStrip ContextMenuStripTimeItemArea
      {
         get { return TimeItemArea.ContextMenuStrip; }
         set { TimeItemArea.ContextMenuStrip = value; }
      }

      public bool AllowAreaSelect { get; set; }
      public bool AllowAreaSelectPartlyInside { get; set; }
      public bool AutoScrollGridEnable { get; set; }
      public bool AutoScrollTimeEnable { get; set; }
      public bool CollisionDetectionSyncron { get; set; }
      public bool TurnOffAllCollisionDetect { get; set; }
      public int ResizeAreaSize { get; set; } = 3;
      public bool ScheduleMode { get; set; }
      public bool TimeMoveMarkerDate { get; set; }
      public bool TimeMoveMarkerRow { get; set; }
      public bool DrawPyjamas { get; set; }
      public Color PyjamasColor { get; set; } = SystemColors.ControlLightLight;
      public Color PyjamasGradientColor { get; set; } = SystemColors.ControlLight;
      public bool TodayLine { get; set; }
      public Color TodayLineColor { get; set; } = Color.Black;
      public bool VerticalDayStripes { get; set; }
      /// <summary>Which days get a stripe, indexed by DayOfWeek (Sunday first).</summary>
      public bool[] VerticalDayStripes_Days { get; set; } = new bool[ 7 ];
      public Color VerticalDayStripesColor { get; set; } = Color.LightGray;
      public NonLinearTime.TimeResolution VerticalDayStripesHighestResolution { get; set; }
      public NonLinearTime.TimeResolution VerticalDayStripesLowestResolution { get; set; }
      public bool VerticalLines { get; set; }
      public Color VerticalLinesColor { get; set; } = Color.Black;

      /// <summary>The item last clicked, or null.</summary>
      public TimeItem FocusedTimeItem { get; set; }

      /// <summary>What a mouse drag is doing now: none unless an item is being moved.</summary>
      public MouseMoveKind MouseMoveKind { get; private set; }

      public event MouseEventHandler OnDateScalerMouseWheel;
      public event EachListItemWhenDataBoundHandler OnEachListItemWhenDataBound_GridNode;
      public event EachListItemWhenDataBoundHandler OnEachListItemWhenDataBound_TimeItem;
      public event EachListItemWhenDataBoundHandler OnEachListItemWhenDataBound_TimeItemLink;
      public event CellSelectChangedHandler OnGridCellSelectChanged;
      public event EventHandler OnGridClick;
      public event EventHandler OnGridDoubleClick;
      public event EventHandler OnTimeItemAreaDoubleClick;
      public event KeyEventHandler OnTimeItemAreaKeyDown;
      public event MouseEventHandler OnTimeItemAreaMouseDown;
      public event EventHandler OnTimeItemAreaMouseHover;
      public event EventHandler OnTimeItemAreaMouseLeave;
      public event MouseEventHandler OnTimeItemAreaMouseMove;
      public event MouseEventHandler OnTimeItemAreaMouseUp;
      public event MouseEventHandler OnTimeItemAreaMouseWheel;
      public event OffscreenDrawEvent OnTimeItemAreaPaintBackground;
      public event OffscreenDrawEvent OnTimeItemAreaPaintForeground;
      public event TimeItemEvent OnTimeItem_AfterCreateByMouse;
      public event TimeItemEvent OnTimeItem_AfterMove;
      public event TimeItemEvent OnTimeItem_BeforeMove;
      public event TimeItemEvent OnTimeItem_Move;
      public event TimeItemEvent OnTimeItem_OnBeforeMouseModeUse;
      public event TimeItemEvent OnTimeItem_SelectionChanged;
      /// <summary>Draws the items whose layout style is Custom.</summary>
      public event TimeItemEvent OnTimeItem_UserDraw;

      static public GanttRow GanttRowFromGridNode( GridNode gridNode )
      {
         return GanttRow.FromGridNode( gridNode );
      }

      internal IEnumerable<TimeItem> AllTimeItems()
      {
         return Grid.AllNodes().SelectMany( n => n.GanttRow.Layers.Cast<Layer>() ).SelectMany( l => l.Items );
      }

      public IEnumerable<TimeItem> GetSelectedTimeItems()
      {
         return AllTimeItems().Where( i => i.Selected ).ToList();
      }

      public void ClearSelected()
      {
         foreach( var item in AllTimeItems() )
            item.Selected = false;
         TimeItemArea.Invalidate();
      }

      /// <summary>
      /// Adds the item to the selection, or takes it out when it is already in.
      /// </summary>
      public void UpdateMultiSelect( TimeItem item )
      {
         if( item == null )
            return;
         item.Selected = !item.Selected;
         FocusedTimeItem = item;
         OnTimeItem_SelectionChanged?.Invoke( this, new TimeItemEventArgs { TimeItem = item } );
      }

      public TimeItem FindTimeItemUserReference( object userReference )
      {
         return AllTimeItems().FirstOrDefault( i => Equals( i.UserReference, userReference ) );
      }

      /// <summary>
      /// The row at a point of the time item area, or null below the last row.
      /// </summary>
      public GanttRow GanttRowFromPoint( Point point )
      {
         GridNode node = Grid.GridStructure.NodeFromY( point.Y + Grid.TopOfRows );
         return node?.GanttRow;
      }

      /// <summary>
      /// The topmost item drawn at a point of the time item area, or null.
      /// </summary>
      public TimeItem TimeItemFromPoint( Point point )
      {
         foreach( var placed in PlacedItems().Reverse() )
         {
            if( placed.Value.Contains( point ) )
               return placed.Key;
         }
         return null;
      }

      /// <summary>
      /// In create mode a drag on the time item area makes a new item on the row under the
      /// mouse, passed to OnTimeItem_AfterCreateByMouse when the button is let go.
      /// </summary>
      public void EnterTimeItemCreateMode( bool enter, TimeItemLayout layout, int layerIndex )
      {
         createMode = enter;
      }

      internal void RefreshAll()
      {
         Grid.Invalidate();
         DateScaler.Invalidate();
         TimeItemArea.Invalidate();
      }

      internal void RaiseTimeItemBound( TimeItem item, object listItem )
      {
         OnEachListItemWhenDataBound_TimeItem?.Invoke( this, new EachListItemWhenDataBoundArgs( item, listItem ) );
      }

      internal void RaiseTimeItemLinkBound( TimeItemLink link, object listItem )
      {
         OnEachListItemWhenDataBound_TimeItemLink?.Invoke( this, new EachListItemWhenDataBoundArgs( link, listItem ) );
      }

      internal void RaiseGridCellSelectChanged( Cell cell )
      {
         OnGridCellSelectChanged?.Invoke( cell, new CellSelectChangedEventArgs() );
      }

      internal void RaiseGridClick( EventArgs e )
      {
         OnGridClick?.Invoke( Grid, e );
      }

      internal void RaiseGridDoubleClick( EventArgs e )
      {
         OnGridDoubleClick?.Invoke( Grid, e );
      }

      /// <summary>
      /// Makes one root row per item of the data source, with a column per property when
      /// AutoCreateColumnsFromDataset is set and there are no columns yet.
      /// </summary>
      internal void BindRootNodes( object dataSource, string dataMember )
      {
         Grid.RootNodes.Clear();
         if( dataSource == null )
            return;
         IList list = DataBinding.ListOf( dataSource, dataMember );
         if( list == null )
            return;
         PropertyDescriptorCollection properties = DataBinding.PropertiesOf( list );
         if( GridProperties.AutoCreateColumnsFromDataset && Grid.Columns.Count == 0 )
         {
            foreach( PropertyDescriptor property in properties )
            {
               if( property.IsBrowsable )
                  Grid.Columns.AddNew( CellType.SingleText ).Title = property.DisplayName;
            }
         }
         foreach( object listItem in list )
         {
            GridNode node = Grid.RootNodes.AddNode();
            for( int i = 0; i < Grid.Columns.Count; i++ )
            {
               PropertyDescriptor property = properties.Find( Grid.Columns[ i ].Title ?? string.Empty, true );
               if( property != null )
                  node.GetCell( i ).Content.Value = property.GetValue( listItem );
            }
            OnEachListItemWhenDataBound_GridNode?.Invoke( this, new EachListItemWhenDataBoundArgs( node, listItem ) );
         }
         RefreshAll();
      }

      /// <summary>
      /// Each shown item with its rectangle in the time item area, rows top to bottom.
      /// </summary>
      internal IEnumerable<KeyValuePair<TimeItem, Rectangle>> PlacedItems()
      {
         int top = 0;
         foreach( GridNode node in Grid.DrawnRows() )
         {
            int height = node.Height;
            GanttRow row = node.GanttRow;
            var lines = row.AssignLines( out int lineCount );
            int lineHeight = height / Math.Max( 1, row.IncreaseRowHeightOnCollision ? lineCount : 1 );
            foreach( Layer layer in row.Layers )
            {
               if( !layer.Visible )
                  continue;
               foreach( TimeItem item in layer.Items )
               {
                  int left = DateScaler.TimeToPixel( item.Start );
                  int right = DateScaler.TimeToPixel( item.Stop );
                  int line = row.IncreaseRowHeightOnCollision && lines.TryGetValue( item, out int l ) ? l : 0;
                  TimeItemLayout layout = item.TimeItemLayout;
                  int topInset = layout == null ? 2 : layout.TopInset;
                  int bottomInset = layout == null ? 2 : layout.BottomInset;
                  int itemTop = top + line * lineHeight + Math.Min( topInset, lineHeight / 3 );
                  int itemHeight = Math.Max( 3, lineHeight - Math.Min( topInset, lineHeight / 3 ) - Math.Min( bottomInset, lineHeight / 3 ) );
                  yield return new KeyValuePair<TimeItem, Rectangle>( item, new Rectangle( left, itemTop, Math.Max( 1, right - left ), itemHeight ) );
               }
            }
            top += height;
         }
      }

      private void WireTimeItemArea()
      {
         TimeItemArea.DoubleClick += ( sender, e ) => OnTimeItemAreaDoubleClick?.Invoke( sender, e );
         TimeItemArea.KeyDown += ( sender, e ) => OnTimeItemAreaKeyDown?.Invoke( sender, e );
         TimeItemArea.MouseHover += ( sender, e ) => OnTimeItemAreaMouseHover?.Invoke( sender, e );
         TimeItemArea.MouseLeave += ( sender, e ) => OnTimeItemAreaMouseLeave?.Invoke( sender, e );
         TimeItemArea.MouseWheel += ( sender, e ) => OnTimeItemAreaMouseWheel?.Invoke( sender, e );
         TimeItemArea.MouseDown += TimeItemAreaMouseDown;
         TimeItemArea.MouseMove += TimeItemAreaMouseMove;
         TimeItemArea.MouseUp += TimeItemAreaMouseUp;
      }

      private void TimeItemAreaMouseDown( object sender, MouseEventArgs e )
      {
         TimeItemArea.Focus();
         OnTimeItemAreaMouseDown?.Invoke( sender, e );
         if( e.Button != MouseButtons.Left )
            return;

         TimeItem item = TimeItemFromPoint( e.Location );
         OnTimeItem_OnBeforeMouseModeUse?.Invoke( this, new TimeItemEventArgs { TimeItem = item, x = e.X, y = e.Y } );

         GanttRow row = GanttRowFromPoint( e.Location );
         if( createMode && item == null && row != null )
         {
            Layer layer = row.Layers.Count > 0 ? row.Layers[ 0 ] : row.Layers.AddLayer();
            creatingItem = new TimeItem();
            creatingItem.Start = DateScaler.PixelToTime( e.X );
            creatingItem.Stop = creatingItem.Start;
            layer.Add( creatingItem );
            return;
         }

         if( item == null )
         {
            ClearSelected();
            FocusedTimeItem = null;
            OnTimeItem_SelectionChanged?.Invoke( this, new TimeItemEventArgs { x = e.X, y = e.Y } );
            return;
         }

         if( (ModifierKeys & Keys.Control) != 0 )
         {
            UpdateMultiSelect( item );
         }
         else
         {
            if( !item.Selected )
               ClearSelected();
            item.Selected = true;
            FocusedTimeItem = item;
            OnTimeItem_SelectionChanged?.Invoke( this, new TimeItemEventArgs { TimeItem = item, x = e.X, y = e.Y } );
         }

         if( item.TimeItemLayout == null || item.TimeItemLayout.AllowMove )
         {
            var before = new TimeItemEventArgs { TimeItem = item, x = e.X, y = e.Y };
            OnTimeItem_BeforeMove?.Invoke( this, before );
            if( before.Allow )
            {
               movingItem = item;
               movingStart = item.Start;
               movingStop = item.Stop;
               movingFromX = e.X;
               MouseMoveKind = MouseMoveKind.move;
            }
         }
      }

      private void TimeItemAreaMouseMove( object sender, MouseEventArgs e )
      {
         if( creatingItem != null )
         {
            DateTime at = DateScaler.PixelToTime( e.X );
            if( at >= creatingItem.Start )
               creatingItem.Stop = at;
         }
         else if( movingItem != null )
         {
            TimeSpan diff = DateScaler.PixelToTime( e.X ) - DateScaler.PixelToTime( movingFromX );
            TimeItemLayout layout = movingItem.TimeItemLayout;
            if( layout != null && layout.SnapStartTime > TimeSpan.Zero )
            {
               long snapped = (movingStart + diff).Ticks / layout.SnapStartTime.Ticks * layout.SnapStartTime.Ticks;
               diff = new DateTime( snapped ) - movingStart;
            }
            GanttRow newRow = (layout == null || layout.AllowChangeRow) ? (GanttRowFromPoint( e.Location ) ?? movingItem.GanttRow) : movingItem.GanttRow;
            var args = new TimeItemEventArgs { TimeItem = movingItem, Diff = diff, NewGanttRow = newRow, x = e.X, y = e.Y };
            OnTimeItem_Move?.Invoke( this, args );
            if( args.Allow )
            {
               movingItem.Start = movingStart + args.Diff;
               movingItem.Stop = movingStop + args.Diff;
               if( args.NewGanttRow != null && args.NewGanttRow != movingItem.GanttRow )
               {
                  int layerIndex = movingItem.GanttRow.Layers.IndexOf( movingItem.Layer );
                  while( args.NewGanttRow.Layers.Count <= layerIndex )
                     args.NewGanttRow.Layers.AddLayer();
                  args.NewGanttRow.Layers[ Math.Max( 0, layerIndex ) ].Add( movingItem );
               }
            }
         }
         OnTimeItemAreaMouseMove?.Invoke( sender, e );
      }

      private void TimeItemAreaMouseUp( object sender, MouseEventArgs e )
      {
         if( creatingItem != null )
         {
            TimeItem created = creatingItem;
            creatingItem = null;
            OnTimeItem_AfterCreateByMouse?.Invoke( this, new TimeItemEventArgs { TimeItem = created, x = e.X, y = e.Y } );
         }
         else if( movingItem != null )
         {
            TimeItem moved = movingItem;
            movingItem = null;
            MouseMoveKind = MouseMoveKind.none;
            OnTimeItem_AfterMove?.Invoke( this, new TimeItemEventArgs { TimeItem = moved, NewGanttRow = moved.GanttRow, Diff = moved.Start - movingStart, x = e.X, y = e.Y } );
         }
         OnTimeItemAreaMouseUp?.Invoke( sender, e );
      }

      internal void PaintTimeItemArea( OffscreenDraw area, Graphics g )
      {
         g.Clear( area.BackColor );
         List<GridNode> rows = Grid.DrawnRows();

         int top = 0;
         for( int i = 0; i < rows.Count; i++ )
         {
            int height = rows[ i ].Height;
            if( DrawPyjamas && i % 2 == 1 )
            {
               using( var brush = new SolidBrush( PyjamasColor ) )
                  g.FillRectangle( brush, 0, top, area.Width, height );
            }
            top += height;
         }

         if( VerticalDayStripes || VerticalLines )
            PaintDays( area, g );

         OnTimeItemAreaPaintBackground?.Invoke( area, new OffscreenDrawArgs( g ) );

         foreach( var placed in PlacedItems() )
            PaintItem( g, placed.Key, placed.Value );

         foreach( TimeItemLink link in TimeItemLinks )
            PaintLink( g, link );

         if( TodayLine )
         {
            int x = DateScaler.TimeToPixel( DateTime.Now );
            using( var pen = new Pen( TodayLineColor ) )
               g.DrawLine( pen, x, 0, x, area.Height );
         }

         OnTimeItemAreaPaintForeground?.Invoke( area, new OffscreenDrawArgs( g ) );
      }

      private void PaintDays( OffscreenDraw area, Graphics g )
      {
         DateTime day = DateScaler.StartTime.Date;
         // Lines and stripes per day only while a day is at least 4 pixels wide.
         if( DateScaler.TimeToPixel( day.AddDays( 1 ) ) - DateScaler.TimeToPixel( day ) < 4 )
            return;
         using( var stripe = new SolidBrush( VerticalDayStripesColor ) )
         using( var line = new Pen( VerticalLinesColor ) )
         {
            for( ; day < DateScaler.StopTime; day = day.AddDays( 1 ) )
            {
               int left = DateScaler.TimeToPixel( day );
               int right = DateScaler.TimeToPixel( day.AddDays( 1 ) );
               bool[] days = VerticalDayStripes_Days;
               if( VerticalDayStripes && days != null && (int) day.DayOfWeek < days.Length && days[ (int) day.DayOfWeek ] )
                  g.FillRectangle( stripe, left, 0, right - left, area.Height );
               if( VerticalLines )
                  g.DrawLine( line, left, 0, left, area.Height );
            }
         }
      }

      private void PaintItem( Graphics g, TimeItem item, Rectangle rect )
      {
         TimeItemLayout layout = LayoutOf( item );
         if( layout.TimeItemStyle == TimeItemStyle.Custom )
         {
            OnTimeItem_UserDraw?.Invoke( this, new TimeItemEventArgs { TimeItem = item, G = g, Rect = rect } );
         }
         else if( layout.TimeItemStyle == TimeItemStyle.Arrow )
         {
            int middle = rect.Top + rect.Height / 2;
            using( var pen = new Pen( layout.Color, 2 ) { EndCap = LineCap.ArrowAnchor } )
               g.DrawLine( pen, rect.Left, middle, rect.Right, middle );
         }
         else
         {
            using( Brush fill = layout.BrushKind == BrushKind.Hatch
               ? (Brush) new HatchBrush( layout.HatchStyle, layout.Color, Color.Transparent )
               : new SolidBrush( layout.Color ) )
               g.FillRectangle( fill, rect );
            using( var frame = new Pen( layout.FrameColor ) )
               g.DrawRectangle( frame, rect );
         }

         foreach( var text in item.TimeItemTexts )
         {
            if( string.IsNullOrEmpty( text.Text ) )
               continue;
            TimeItemTextLayout textLayout = text.TimeItemTextLayout ?? new TimeItemTextLayout();
            var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
            if( textLayout.NoWrap )
               flags |= TextFormatFlags.SingleLine;
            TextRenderer.DrawText( g, text.Text, textLayout.Font ?? Font, rect, textLayout.Color, flags );
         }

         if( item.Selected )
         {
            using( var handles = new SolidBrush( layout.SelectHandles ) )
            {
               g.FillRectangle( handles, rect.Left - 2, rect.Top + rect.Height / 2 - 2, 4, 4 );
               g.FillRectangle( handles, rect.Right - 2, rect.Top + rect.Height / 2 - 2, 4, 4 );
            }
         }
      }

      private TimeItemLayout LayoutOf( TimeItem item )
      {
         return item.TimeItemLayout
            ?? TimeItemLayouts.FirstOrDefault( l => l.Name != null && l.Name == item.Layer?.TimeItemLayout )
            ?? new TimeItemLayout();
      }

      private void PaintLink( Graphics g, TimeItemLink link )
      {
         if( link.Start == null || link.Target == null )
            return;
         Rectangle? from = null, to = null;
         foreach( var placed in PlacedItems() )
         {
            if( placed.Key == link.Start )
               from = placed.Value;
            if( placed.Key == link.Target )
               to = placed.Value;
         }
         if( from == null || to == null )
            return;
         using( var pen = new Pen( link.Color, link.Width ) { EndCap = LineCap.ArrowAnchor } )
            g.DrawLine( pen, from.Value.Right, from.Value.Top + from.Value.Height / 2, to.Value.Left, to.Value.Top + to.Value.Height / 2 );
      }
   }

   /// <summary>
   /// The time item area: paints through the Gantt and reports its drawing bounds.
   /// </summary>
   public class OffscreenDraw : Control
   {
      private readonly Gantt gantt;

      internal OffscreenDraw( Gantt gantt )
      {
         this.gantt = gantt;
         DoubleBuffered = true;
         SetStyle( ControlStyles.Selectable, true );
      }

      /// <summary>Time runs across (false); a flipped view, with time running down, is not used.</summary>
      public bool FlipView
      {
         get { return false; }
      }

      public Rectangle CalcRect
      {
         get { return ClientRectangle; }
      }

      public int CalcTop
      {
         get { return ClientRectangle.Top; }
      }

      public int CalcBottom
      {
         get { return ClientRectangle.Bottom; }
      }

      public int CalcLeft
      {
         get { return ClientRectangle.Left; }
      }

      public int CalcWidth
      {
         get { return ClientRectangle.Width; }
      }

      protected override void OnPaint( PaintEventArgs e )
      {
         base.OnPaint( e );
         gantt.PaintTimeItemArea( this, e.Graphics );
      }

      protected override void OnResize( EventArgs e )
      {
         base.OnResize( e );
         Invalidate();
      }
   }

   /// <summary>
   /// The date scale over the time item area: it maps times to pixels (StartTime at the left
   /// edge, StopTime at the right) and draws a plain ruler of days or hours.
   /// </summary>
   public class DateScaler : Control
   {
      private readonly Gantt gantt;
      private DateTime startTime = DateTime.Today;
      private DateTime stopTime = DateTime.Today.AddDays( 14 );

      internal DateScaler( Gantt gantt )
      {
         this.gantt = gantt;
         DoubleBuffered = true;
      }

      public bool ReScaleWithControl { get; set; }
      public Color SpanTextColor { get; set; } = Color.SlateGray;

      public DateTime StartTime
      {
         get { return startTime; }
         set { SetRange( value, stopTime ); }
      }

      public DateTime StopTime
      {
         get { return stopTime; }
         set { SetRange( startTime, value ); }
      }

      private int PixelWidth
      {
         get { return Math.Max( 1, gantt.TimeItemArea.Width ); }
      }

      /// <summary>
      /// The x of a time in the time item area.
      /// </summary>
      public int TimeToPixel( DateTime time )
      {
         double span = (stopTime - startTime).Ticks;
         if( span <= 0 )
            return 0;
         double x = (time - startTime).Ticks / span * PixelWidth;
         return (int) Math.Max( int.MinValue / 2, Math.Min( int.MaxValue / 2, Math.Round( x ) ) );
      }

      /// <summary>
      /// The time at an x of the time item area.
      /// </summary>
      public DateTime PixelToTime( int x )
      {
         long ticks = startTime.Ticks + (long) ((double) (stopTime - startTime).Ticks * x / PixelWidth);
         return new DateTime( Math.Max( DateTime.MinValue.Ticks, Math.Min( DateTime.MaxValue.Ticks, ticks ) ) );
      }

      /// <summary>
      /// Shifts the shown range by a number of pixels: positive moves later.
      /// </summary>
      public void Pan( int pixels )
      {
         TimeSpan shift = PixelToTime( pixels ) - startTime;
         SetRange( startTime + shift, stopTime + shift );
      }

      /// <summary>
      /// Shows the range from start to stop (the change is made at once, in one step).
      /// </summary>
      public void AnimateScaleTransition( DateTime start, DateTime stop, int steps )
      {
         SetRange( start, stop );
      }

      internal void SetRange( DateTime start, DateTime stop )
      {
         DateScalerProperties bounds = gantt.DateScalerProperties;
         if( bounds != null )
         {
            if( start < bounds.LowerBound )
               start = bounds.LowerBound;
            if( stop > bounds.UpperBound )
               stop = bounds.UpperBound;
         }
         if( stop <= start )
            return;
         startTime = start;
         stopTime = stop;
         gantt.RefreshAll();
      }

      protected override void OnPaint( PaintEventArgs e )
      {
         base.OnPaint( e );
         Graphics g = e.Graphics;
         g.Clear( BackColor );
         TimeSpan step = TimeSpan.FromDays( 1 );
         string format = "d";
         if( TimeToPixel( startTime + step ) - TimeToPixel( startTime ) > 400 )
         {
            step = TimeSpan.FromHours( 1 );
            format = "t";
         }
         else if( TimeToPixel( startTime + step ) - TimeToPixel( startTime ) < 40 )
         {
            step = TimeSpan.FromDays( 7 );
         }
         DateTime mark = step < TimeSpan.FromDays( 1 ) ? new DateTime( startTime.Year, startTime.Month, startTime.Day, startTime.Hour, 0, 0 ) : startTime.Date;
         using( var pen = new Pen( ForeColor ) )
         {
            for( ; mark < stopTime; mark += step )
            {
               int x = TimeToPixel( mark );
               g.DrawLine( pen, x, Height - 6, x, Height );
               TextRenderer.DrawText( g, mark.ToString( format ), Font, new Point( x + 2, Height / 2 - Font.Height / 2 ), SpanTextColor );
            }
            g.DrawLine( pen, 0, Height - 1, Width, Height - 1 );
         }
      }
   }

   public class DateScalerProperties
   {
      private readonly Gantt gantt;

      internal DateScalerProperties( Gantt gantt )
      {
         this.gantt = gantt;
      }

      public ContextMenuStrip ContextMenuStrip
      {
         get { return gantt.DateScaler.ContextMenuStrip; }
         set { gantt.DateScaler.ContextMenuStrip = value; }
      }

      public DateTime StartTime
      {
         get { return gantt.DateScaler.StartTime; }
         set { gantt.DateScaler.StartTime = value; }
      }

      public DateTime StopTime
      {
         get { return gantt.DateScaler.StopTime; }
         set { gantt.DateScaler.StopTime = value; }
      }

      /// <summary>The earliest time the scale may show.</summary>
      public DateTime LowerBound { get; set; } = DateTime.MinValue;
      /// <summary>The latest time the scale may show.</summary>
      public DateTime UpperBound { get; set; } = DateTime.MaxValue;

      public Color SpanTextColor
      {
         get { return gantt.DateScaler.SpanTextColor; }
         set { gantt.DateScaler.SpanTextColor = value; }
      }

      public int FiscalYearStartMonth { get; set; } = 1;
      public Color FishEyeColor { get; set; }
      public bool FishEyeenabled { get; set; }
      public FishEyeMagnification FishEyeMagnification { get; set; }
      public Color MarkerTextColor { get; set; }
      public ResizingType ResizeType { get; set; }
      public Color ScaleMarkerColor { get; set; }
      public bool ShowWeekNumbers { get; set; }
      public DayOfWeek StartOfWeek { get; set; }
      public bool UseDayNumbersNotWeeks { get; set; }
   }

   public class GridProperties
   {
      private readonly Gantt gantt;
      private object rootNodesDataSource;
      private string rootNodesDataMember;

      internal GridProperties( Gantt gantt )
      {
         this.gantt = gantt;
      }

      public List<CellLayout> CellLayouts { get; } = new List<CellLayout>();
      public bool AutoCreateColumnsFromDataset { get; set; }
      public bool DrawPyjamas { get; set; }
      public Color PyjamasColor { get; set; } = SystemColors.ControlLight;
      public Color PyjamasGradientColor { get; set; } = SystemColors.ControlLightLight;
      public bool HasHeader { get; set; } = true;
      public BorderStyle BorderStyle { get; set; }
      public Color BottomColor { get; set; }
      public ImageList ImageList { get; set; }

      public Color BackColor
      {
         get { return gantt.Grid.BackColor; }
         set { gantt.Grid.BackColor = value; }
      }

      public ContextMenuStrip ContextMenuStrip
      {
         get { return gantt.Grid.ContextMenuStrip; }
         set { gantt.Grid.ContextMenuStrip = value; }
      }

      /// <summary>
      /// Binds the root rows: one row per item of the list, raising
      /// OnEachListItemWhenDataBound_GridNode for each.
      /// </summary>
      public object RootNodes_DataSource
      {
         get { return rootNodesDataSource; }
         set
         {
            rootNodesDataSource = value;
            gantt.BindRootNodes( rootNodesDataSource, rootNodesDataMember );
         }
      }

      public string RootNodes_DataMember
      {
         get { return rootNodesDataMember; }
         set
         {
            rootNodesDataMember = value;
            if( rootNodesDataSource != null )
               gantt.BindRootNodes( rootNodesDataSource, rootNodesDataMember );
         }
      }
   }
}
