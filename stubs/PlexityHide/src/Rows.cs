// Stand-in for the PlexityHide GTP Gantt control library (PlexityHide.GTP), which no registry
// serves: the rows of the time item area, their layers of time items, and the looks of items.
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
   /// <summary>
   /// The time item part of a grid row: its layers of time items.
   /// </summary>
   public class GanttRow
   {
      internal GanttRow( GridNode gridNode )
      {
         GridNode = gridNode;
         Layers = new Layers( this );
         // Every row has layer 0.
         Layers.AddLayer();
      }

      /// <summary>
      /// The row of a grid node (the same as Gantt.GanttRowFromGridNode).
      /// </summary>
      static public GanttRow FromGridNode( GridNode gridNode )
      {
         return gridNode?.GanttRow;
      }

      public GridNode GridNode { get; }
      public Layers Layers { get; }
      public bool CollisionDetectBetweenLayers { get; set; } = true;
      public bool CollisionDetect_UseConflictAreas { get; set; }
      /// <summary>When items overlap, the row grows to give each its own line.</summary>
      public bool IncreaseRowHeightOnCollision { get; set; }
      public int IncreaseRow_SuggestedHeightPerItem { get; set; } = Grid.DefaultRowHeight;

      internal Gantt Gantt
      {
         get { return GridNode.Grid?.Gantt; }
      }

      /// <summary>
      /// How many lines the row needs so that no two overlapping items share one: the largest
      /// number of items that overlap at any time (at least 1).
      /// </summary>
      public int SubColumnsFromCollisionDetect
      {
         get
         {
            var lines = AssignLines( out int count );
            return Math.Max( 1, count );
         }
      }

      /// <summary>
      /// Puts each item on the first line where it overlaps nothing, layer by layer, or across
      /// layers when CollisionDetectBetweenLayers is set.
      /// </summary>
      internal Dictionary<TimeItem, int> AssignLines( out int lineCount )
      {
         var result = new Dictionary<TimeItem, int>();
         lineCount = 0;
         var groups = CollisionDetectBetweenLayers
            ? new List<IEnumerable<TimeItem>> { Layers.Cast<Layer>().Where( l => l.Visible ).SelectMany( l => l.Items ) }
            : Layers.Cast<Layer>().Where( l => l.Visible ).Select( l => (IEnumerable<TimeItem>) l.Items ).ToList();
         foreach( var group in groups )
         {
            var lineEnds = new List<DateTime>();
            foreach( var item in group.OrderBy( i => i.Start ) )
            {
               int line = lineEnds.FindIndex( end => end <= item.Start );
               if( line < 0 )
               {
                  line = lineEnds.Count;
                  lineEnds.Add( item.Stop );
               }
               else
               {
                  lineEnds[ line ] = item.Stop;
               }
               result[ item ] = line;
            }
            lineCount = Math.Max( lineCount, lineEnds.Count );
         }
         return result;
      }
   }

   public class Layers : IEnumerable
   {
      private readonly GanttRow row;
      private readonly List<Layer> layers = new List<Layer>();

      internal Layers( GanttRow row )
      {
         this.row = row;
      }

      public int Count
      {
         get { return layers.Count; }
      }

      public Layer this[ int index ]
      {
         get { return layers[ index ]; }
      }

      public Layer AddLayer()
      {
         var layer = new Layer( row );
         layers.Add( layer );
         return layer;
      }

      public int IndexOf( Layer layer )
      {
         return layers.IndexOf( layer );
      }

      public void Remove( Layer layer )
      {
         layers.Remove( layer );
         row.Gantt?.RefreshAll();
      }

      public void Clear()
      {
         layers.Clear();
         row.Gantt?.RefreshAll();
      }

      public IEnumerator GetEnumerator()
      {
         return layers.GetEnumerator();
      }
   }

   /// <summary>
   /// The time items of one layer of a row. Setting DataSource makes one item per list item,
   /// reading start and stop from the members named by NameInDS_Start and NameInDS_Stop.
   /// </summary>
   public class Layer : IEnumerable
   {
      private readonly List<TimeItem> items = new List<TimeItem>();
      private object dataSource;
      private bool visible = true;
      private TimeItemDataConnect dataConnect;

      internal Layer( GanttRow row )
      {
         GanttRow = row;
      }

      public GanttRow GanttRow { get; }
      public string NameInDS_Start { get; set; } = "Start";
      public string NameInDS_Stop { get; set; } = "Stop";
      public string NameInDS_Identity { get; set; }

      /// <summary>
      /// The name of the Gantt's TimeItemLayout for items of this layer that have none.
      /// </summary>
      public string TimeItemLayout { get; set; }

      internal IEnumerable<TimeItem> Items
      {
         get { return items; }
      }

      public int Count
      {
         get { return items.Count; }
      }

      public TimeItem this[ int index ]
      {
         get { return items[ index ]; }
      }

      public bool Visible
      {
         get { return visible; }
         set
         {
            visible = value;
            GanttRow.Gantt?.RefreshAll();
         }
      }

      public void Add( TimeItem item )
      {
         item.Layer?.Remove( item );
         item.Layer = this;
         items.Add( item );
         GanttRow.Gantt?.RefreshAll();
      }

      public void Remove( TimeItem item )
      {
         if( items.Remove( item ) )
         {
            item.Layer = null;
            item.Selected = false;
            GanttRow.Gantt?.RefreshAll();
         }
      }

      public void Clear()
      {
         foreach( var item in items )
            item.Layer = null;
         items.Clear();
         GanttRow.Gantt?.RefreshAll();
      }

      public TimeItemDataConnect EnsuredTimeItemDataConnect()
      {
         return dataConnect ?? (dataConnect = new TimeItemDataConnect( this ));
      }

      public object DataSource
      {
         get { return dataSource; }
         set
         {
            dataSource = value;
            Clear();
            if( value != null )
               EnsuredTimeItemDataConnect().Bind( value );
         }
      }

      public IEnumerator GetEnumerator()
      {
         return items.GetEnumerator();
      }
   }

   /// <summary>
   /// Reads time items from a layer's data source; OnBeforeDSToTimeItem sees each value read
   /// and may replace it (a null start or stop leaves the item's own value).
   /// </summary>
   public class TimeItemDataConnect
   {
      private readonly Layer layer;

      internal TimeItemDataConnect( Layer layer )
      {
         this.layer = layer;
      }

      public event TimeItemToDSEventHandler OnBeforeDSToTimeItem;

      internal void Bind( object dataSource )
      {
         IList list = DataBinding.ListOf( dataSource, null );
         if( list == null )
            return;
         PropertyDescriptorCollection properties = DataBinding.PropertiesOf( list );
         foreach( object listItem in list )
         {
            var item = new TimeItem();
            object start = ReadValue( properties.Find( layer.NameInDS_Start, true ), listItem );
            object stop = ReadValue( properties.Find( layer.NameInDS_Stop, true ), listItem );
            if( start is DateTime startTime )
               item.Start = startTime;
            if( stop is DateTime stopTime )
               item.Stop = stopTime;
            else if( stop is string stopText && DateTime.TryParse( stopText, out DateTime parsedStop ) )
               item.Stop = parsedStop;
            if( start is string startText && DateTime.TryParse( startText, out DateTime parsedStart ) )
               item.Start = parsedStart;
            layer.Add( item );
            layer.GanttRow.Gantt?.RaiseTimeItemBound( item, listItem );
         }
      }

      private object ReadValue( PropertyDescriptor property, object listItem )
      {
         if( property == null )
            return null;
         var args = new TimeItemAndDSArgs { PropertyDescriptorInDS = property, Value = property.GetValue( listItem ) };
         OnBeforeDSToTimeItem?.Invoke( this, args );
         return args.Value;
      }
   }

   /// <summary>
   /// A bar from Start to Stop on a row, drawn with its TimeItemLayout and labelled with its
   /// TimeItemTexts.
   /// </summary>
   public class TimeItem
   {
      private DateTime start;
      private DateTime stop;
      private bool selected;

      public DateTime Start
      {
         get { return start; }
         set
         {
            start = value;
            Layer?.GanttRow.Gantt?.RefreshAll();
         }
      }

      public DateTime Stop
      {
         get { return stop; }
         set
         {
            stop = value;
            Layer?.GanttRow.Gantt?.RefreshAll();
         }
      }

      public object UserReference { get; set; }
      public TimeItemLayout TimeItemLayout { get; set; }
      public List<TimeItemText> TimeItemTexts { get; } = new List<TimeItemText>();
      /// <summary>The layer holding the item; null once it is removed.</summary>
      public Layer Layer { get; internal set; }

      public GanttRow GanttRow
      {
         get { return Layer?.GanttRow; }
      }

      public bool Selected
      {
         get { return selected; }
         set
         {
            selected = value;
            Layer?.GanttRow.Gantt?.TimeItemArea.Invalidate();
         }
      }

      /// <summary>
      /// Moves the item to begin at newStart, keeping its length.
      /// </summary>
      public void MoveTo( DateTime newStart )
      {
         TimeSpan length = stop - start;
         start = newStart;
         Stop = newStart + length;
      }

      /// <summary>
      /// Shows the item: expands its row's parents and scrolls the time scale to its start when
      /// it is outside.
      /// </summary>
      public void MakeSureVisible()
      {
         GanttRow?.GridNode.MakeSureVisible();
         Gantt gantt = GanttRow?.Gantt;
         if( gantt != null && (start < gantt.DateScaler.StartTime || start > gantt.DateScaler.StopTime) )
         {
            TimeSpan span = gantt.DateScaler.StopTime - gantt.DateScaler.StartTime;
            gantt.DateScaler.AnimateScaleTransition( start, start + span, 1 );
         }
      }
   }

   public class TimeItemText
   {
      public string Text { get; set; }
      public TimeItemTextLayout TimeItemTextLayout { get; set; }
   }

   public class TimeItemTextLayout
   {
      public Font Font { get; set; }
      public Color Color { get; set; } = Color.Black;
      public bool NoWrap { get; set; }
      public StringAlignment VertAlign { get; set; }
   }

   /// <summary>
   /// How a time item looks and what the mouse may do with it.
   /// </summary>
   public class TimeItemLayout
   {
      public string Name { get; set; }
      public TimeItemStyle TimeItemStyle { get; set; } = TimeItemStyle.Frame;
      public Color Color { get; set; } = Color.SteelBlue;
      public Color FrameColor { get; set; } = Color.Black;
      public Color SelectHandles { get; set; } = Color.Black;
      public BrushKind BrushKind { get; set; }
      public HatchStyle HatchStyle { get; set; } = HatchStyle.BackwardDiagonal;
      /// <summary>Pixels left free above the item in its row line.</summary>
      public int TopInset { get; set; } = 2;
      /// <summary>Pixels left free below the item in its row line.</summary>
      public int BottomInset { get; set; } = 2;
      public bool ExtraAddOnDraw { get; set; }
      public bool AllowMove { get; set; } = true;
      public bool AllowChangeRow { get; set; } = true;
      public bool AllowResizeEast { get; set; } = true;
      public bool AllowResizeWest { get; set; } = true;
      public bool AllowLinkReAssignStart { get; set; }
      public bool AllowLinkReAssignTarget { get; set; }
      public bool AllowLinkSelectionStart { get; set; }
      public bool AllowLinkSelectionTarget { get; set; }
      /// <summary>Moves snap the start to a multiple of this; zero does not snap.</summary>
      public TimeSpan SnapStartTime { get; set; }
      public TimeSpan SnapStopTime { get; set; }
   }

   /// <summary>
   /// A link between two time items, made for each item of TimeItemLinks.DataSource.
   /// </summary>
   public class TimeItemLink
   {
      public object UserReference { get; set; }
      public Color Color { get; set; } = Color.Black;
      public TimeItemLinkDrawStyle TimeItemLinkDrawStyle { get; set; }
      public int Width { get; set; } = 1;
      public int ZIndex { get; set; }
      public TimeItem Start { get; set; }
      public TimeItem Target { get; set; }
   }

   public class TimeItemLinks : IEnumerable
   {
      private readonly Gantt gantt;
      private readonly List<TimeItemLink> links = new List<TimeItemLink>();
      private object dataSource;

      internal TimeItemLinks( Gantt gantt )
      {
         this.gantt = gantt;
      }

      public TimeItemLinkDrawStrategy TimeItemLinkDrawStrategy { get; set; }

      /// <summary>
      /// One link per list item, each passed to OnEachListItemWhenDataBound_TimeItemLink.
      /// </summary>
      public object DataSource
      {
         get { return dataSource; }
         set
         {
            dataSource = value;
            links.Clear();
            IList list = DataBinding.ListOf( value, null );
            if( list != null )
            {
               foreach( object listItem in list )
               {
                  var link = new TimeItemLink();
                  links.Add( link );
                  gantt.RaiseTimeItemLinkBound( link, listItem );
               }
            }
            gantt.RefreshAll();
         }
      }

      public void Clear()
      {
         links.Clear();
         gantt.RefreshAll();
      }

      public IEnumerator GetEnumerator()
      {
         return links.GetEnumerator();
      }
   }
}
