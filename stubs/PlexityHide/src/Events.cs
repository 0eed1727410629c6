// Stand-in for the PlexityHide GTP Gantt control library (PlexityHide.GTP), which no registry
// serves: the event handlers, event data and option enums that the program uses.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;

namespace PlexityHide.GTP
{
   public delegate void TimeItemEvent( Gantt gantt, TimeItemEventArgs e );
   public delegate void OffscreenDrawEvent( OffscreenDraw offscreenDraw, OffscreenDrawArgs e );
   public delegate void EachListItemWhenDataBoundHandler( object sender, EachListItemWhenDataBoundArgs e );
   public delegate void CellSelectChangedHandler( Cell cell, CellSelectChangedEventArgs e );
   public delegate void RowResizeEventHandler( Grid grid, RowResizeArgs e );
   public delegate void RowResizeDoneEventHandler( Grid grid, RowResizeDoneArgs e );
   public delegate void NodeExpandStatusHandler( GridNode gridNode );
   public delegate void UnBindedSortHandler( Grid grid, UnBindedSortArgs e );
   public delegate void BeforeEditEventHandler( Grid grid, BeforeEditEventArgs e );
   public delegate void TimeItemToDSEventHandler( TimeItemDataConnect dataConnect, TimeItemAndDSArgs e );

   /// <summary>
   /// A time item being drawn, selected, created or moved. Handlers of the Before events can
   /// refuse by setting Allow to false.
   /// </summary>
   public class TimeItemEventArgs : EventArgs
   {
      public TimeItem TimeItem { get; set; }
      public Graphics G { get; set; }
      public Rectangle Rect { get; set; }
      public bool Allow { get; set; } = true;
      /// <summary>How far a move has shifted the item so far.</summary>
      public TimeSpan Diff { get; set; }
      /// <summary>The row a move drops the item on.</summary>
      public GanttRow NewGanttRow { get; set; }
      public int x { get; set; }
      public int y { get; set; }
   }

   public class OffscreenDrawArgs : EventArgs
   {
      public OffscreenDrawArgs( Graphics g )
      {
         G = g;
      }

      public Graphics G { get; }
   }

   /// <summary>
   /// One list item of a data source bound to a row, time item or link.
   /// </summary>
   public class EachListItemWhenDataBoundArgs : EventArgs
   {
      public EachListItemWhenDataBoundArgs( object gtpObject, object listItem )
      {
         GTPObject = gtpObject;
         CurrencyManagerListItem = listItem;
      }

      /// <summary>The GridNode, TimeItem or TimeItemLink made for the list item.</summary>
      public object GTPObject { get; }
      public object CurrencyManagerListItem { get; }
   }

   public class CellSelectChangedEventArgs : EventArgs
   {
   }

   public class RowResizeArgs : EventArgs
   {
      public GridNode GridNode { get; set; }
   }

   public class RowResizeDoneArgs : EventArgs
   {
      public GridNode GridNode { get; set; }
   }

   /// <summary>
   /// A column sort left to the handler: it sorts aListToSort (the column's rows) itself.
   /// </summary>
   public class UnBindedSortArgs : EventArgs
   {
      public GridColumn aColumn { get; set; }
      public ArrayList aListToSort { get; set; }
      public bool descending { get; set; }
   }

   public class BeforeEditEventArgs : EventArgs
   {
      public bool editAllowed = true;
   }

   /// <summary>
   /// A value read from a data source for a time item; a handler may replace it.
   /// </summary>
   public class TimeItemAndDSArgs : EventArgs
   {
      public PropertyDescriptor PropertyDescriptorInDS { get; set; }
      public object Value { get; set; }
   }

   public enum CellType
   {
      SingleText
   }

   public enum FishEyeMagnification
   {
      Normal,
      Medium,
      Huge
   }

   public enum MouseMoveKind
   {
      none,
      move,
      resizeWest,
      resizeEast
   }

   public enum ResizingType
   {
      Normal,
      None,
      FitToBounds
   }

   public enum TimeItemLinkDrawStrategy
   {
      LinkWhenAllVisible
   }

   public enum TimeItemLinkDrawStyle
   {
      FilledArrow
   }

   /// <summary>
   /// How a time item is drawn: Custom leaves it to the OnTimeItem_UserDraw handlers.
   /// </summary>
   public enum TimeItemStyle
   {
      Custom,
      DrawFrame,
      Frame,
      Arrow
   }

   public enum BrushKind
   {
      Solid,
      Hatch
   }

   public static class NonLinearTime
   {
      public enum TimeResolution
      {
         days
      }
   }
}
