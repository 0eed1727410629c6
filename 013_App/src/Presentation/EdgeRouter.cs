/*
 * Shifts the segments of routed paths sideways so that segments sharing a lane don't overlap, and
 * keeps the routed paths in a list. Each placed segment's span is recorded per lane, with separate
 * tables for vertical and horizontal lanes, so later paths spread around earlier ones. The shift
 * step and its limit come from the renderer's scale factors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Presentation;
internal class EdgeRouter
{
   GridRenderer renderer;
   Dictionary<int, List<Interval>> verticalSegments = [];
   Dictionary<int, List<Interval>> horizontalSegments = [];
   List<RoutedPath> routes = [];

   public EdgeRouter(GridRenderer renderer)
   {
      this.renderer = renderer;
   }
   /// <summary>
   /// Tries offsets 0, +s, -s, +2s, -2s and so on, where s is SmallScaleFactor, and records the
   /// interval in the first lane where it overlaps nothing. With s = 2 the order is 0, 2, -2, 4,
   /// -4. Once an offset exceeds ThinScaleFactor, it returns 0 without recording the interval.
   /// </summary>
   int FindOffset(ref Interval interval, int position, Dictionary<int, List<Interval>> lanes)
   {
      int offset = 0;
      bool flip = true;
      bool placed = false;
      while (!placed)
      {
         int lane = position + offset;
         List<Interval>? occupied = null;

         if (lanes.TryGetValue(lane, out occupied))
         {
            if (interval.OverlapsAny(occupied))
            {
               if (flip)
               {
                  offset = -offset;

                  offset += (int)renderer.SmallScaleFactor;
                  flip = false;

                  if (Math.Abs(offset) > renderer.ThinScaleFactor)
                     return 0;
               }
               else
               {
                  offset = -offset;
                  flip = true;
               }
            }
            else
            {
               placed = true;
            }
         }
         else
         {
            occupied = [];
            lanes[lane] = occupied;
            placed = true;
         }

         if (placed)
            occupied.Add(interval);
      }

      return offset;
   }

   public void SpreadOverlaps(Point[] points)
   {
      for (int i = 0; i < points.Length - 1; i++)
      {
         Point start = points[i];
         Point end = points[i + 1];

         // Segments with equal X are vertical and shift in X. Every other segment is treated as
         // horizontal: it spans its X range and shifts in Y.
         if (start.X == end.X)
         {
            Interval vertical = new Interval(start.Y, end.Y);
            var shiftX = FindOffset(ref vertical, start.X, verticalSegments);

            start.X += shiftX;
            end.X += shiftX;
         }
         else
         {
            Interval horizontal = new(start.X, end.X);

            var shiftY = FindOffset(ref horizontal, start.Y, horizontalSegments);

            start.Y += shiftY;
            end.Y += shiftY;
         }

         // The shifted end is stored back, so the next segment starts from it and consecutive
         // segments stay joined.
         points[i] = start;
         points[i + 1] = end;
      }
   }

   public void AddRoute(Point[] points, bool fixedStart, bool fixedEnd)
   {
      routes.Add(new RoutedPath { Points = points, FixedStart = fixedStart, FixedEnd = fixedEnd });
   }

   public List<RoutedPath> GetRoutes() => routes;

   struct Interval
   {
      public int Min;
      public int Max;

      public Interval(int first, int second)
      {
         Min = Math.Min(first, second);
         Max = Math.Max(first, second);
      }
      /// <summary>
      /// Both directions are checked so that an interval inside another counts, and endpoints are
      /// inclusive: [0,5] and [5,9] overlap.
      /// </summary>
      public bool OverlapsAny(List<Interval> others)
      {
         foreach (var other in others)
            if (other.Touches(this) || Touches(other))
               return true;

         return false;
      }
      bool Touches(Interval other) => Contains(other.Min) || Contains(other.Max);
      bool Contains(int value) => value >= Min && value <= Max;
   }

   public struct RoutedPath
   {
      public Point[] Points;
      public bool FixedStart, FixedEnd;
   }
}
