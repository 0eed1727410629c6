using System;

namespace AldaLix
{
   /// <summary>
   /// A box with faces parallel to the axes, given by its minimum and maximum corners. A new box
   /// is null (empty): merging points or boxes into it grows it. Null boxes merge away, and
   /// merging an infinite box makes the result infinite.
   /// </summary>
   public class AxisAlignedBox
   {
      private enum Extent
      {
         Null,
         Finite,
         Infinite
      }

      private Vector3 mMinimum = new Vector3( -0.5 );
      private Vector3 mMaximum = new Vector3( 0.5 );
      private Extent mExtent = Extent.Null;

      /// <summary>
      /// A null (empty) box.
      /// </summary>
      public AxisAlignedBox()
      {
      }

      public AxisAlignedBox( Vector3 min, Vector3 max )
      {
         SetExtents( min, max );
      }

      public AxisAlignedBox( double mx, double my, double mz, double Mx, double My, double Mz )
         : this( new Vector3( mx, my, mz ), new Vector3( Mx, My, Mz ) )
      {
      }

      /// <summary>
      /// A new null box each time, so changing it changes no other.
      /// </summary>
      static public AxisAlignedBox NullBox
      {
         get { return new AxisAlignedBox(); }
      }

      public Vector3 Minimum
      {
         get { return mMinimum; }
      }

      public Vector3 Maximum
      {
         get { return mMaximum; }
      }

      public bool IsNull
      {
         get { return mExtent == Extent.Null; }
      }

      public bool IsFinite
      {
         get { return mExtent == Extent.Finite; }
      }

      /// <summary>
      /// Makes the box finite with these corners; min must not exceed max on any axis.
      /// </summary>
      public void SetExtents( Vector3 min, Vector3 max )
      {
         mExtent = Extent.Finite;
         mMinimum = min;
         mMaximum = max;
      }

      /// <summary>
      /// The middle of a finite box; zero for a null box.
      /// </summary>
      public Vector3 Center
      {
         get
         {
            if( mExtent != Extent.Finite )
               return Vector3.ZERO;
            return (mMaximum + mMinimum) * 0.5;
         }
      }

      /// <summary>
      /// Maximum minus minimum; zero for a null box, infinite for an infinite one.
      /// </summary>
      public Vector3 Size
      {
         get
         {
            switch( mExtent )
            {
            case Extent.Null:
               return Vector3.ZERO;
            case Extent.Finite:
               return mMaximum - mMinimum;
            default:
               return new Vector3( double.PositiveInfinity );
            }
         }
      }

      /// <summary>
      /// The eight corners of a finite box: the four at minimum z, then the four at maximum z.
      /// </summary>
      public Vector3[] GetAllCorners()
      {
         return new Vector3[]
         {
            new Vector3( mMinimum.x, mMinimum.y, mMinimum.z ),
            new Vector3( mMinimum.x, mMaximum.y, mMinimum.z ),
            new Vector3( mMaximum.x, mMaximum.y, mMinimum.z ),
            new Vector3( mMaximum.x, mMinimum.y, mMinimum.z ),
            new Vector3( mMaximum.x, mMaximum.y, mMaximum.z ),
            new Vector3( mMinimum.x, mMaximum.y, mMaximum.z ),
            new Vector3( mMinimum.x, mMinimum.y, mMaximum.z ),
            new Vector3( mMaximum.x, mMinimum.y, mMaximum.z ),
         };
      }

      /// <summary>
      /// Grows this box to hold rhs too. A null or null-extent rhs changes nothing.
      /// </summary>
      public void Merge( AxisAlignedBox rhs )
      {
         if( rhs == null || rhs.mExtent == Extent.Null || mExtent == Extent.Infinite )
            return;

         if( rhs.mExtent == Extent.Infinite )
         {
            mExtent = Extent.Infinite;
         }
         else if( mExtent == Extent.Null )
         {
            SetExtents( rhs.mMinimum, rhs.mMaximum );
         }
         else
         {
            Vector3 min = mMinimum;
            Vector3 max = mMaximum;
            max.MakeCeil( rhs.mMaximum );
            min.MakeFloor( rhs.mMinimum );
            SetExtents( min, max );
         }
      }

      /// <summary>
      /// Grows this box to hold the point; a null box becomes the point itself.
      /// </summary>
      public void Merge( Vector3 point )
      {
         switch( mExtent )
         {
         case Extent.Null:
            SetExtents( point, point );
            return;
         case Extent.Finite:
            mMaximum.MakeCeil( point );
            mMinimum.MakeFloor( point );
            return;
         default:
            return;
         }
      }

      /// <summary>
      /// True when the point lies inside or on the box; never for a null box, always for an
      /// infinite one.
      /// </summary>
      internal bool Contains( Vector3 v )
      {
         switch( mExtent )
         {
         case Extent.Null:
            return false;
         case Extent.Finite:
            return mMinimum.x <= v.x && v.x <= mMaximum.x &&
                   mMinimum.y <= v.y && v.y <= mMaximum.y &&
                   mMinimum.z <= v.z && v.z <= mMaximum.z;
         default:
            return true;
         }
      }

      public override string ToString()
      {
         switch( mExtent )
         {
         case Extent.Null:
            return "AxisAlignedBox(null)";
         case Extent.Finite:
            return string.Format( "AxisAlignedBox(min={0}, max={1})", mMinimum, mMaximum );
         default:
            return "AxisAlignedBox(infinite)";
         }
      }
   }
}
