/*
 * Holds up to four bone influences for one vertex, each a bone index paired with a weight; the
 * numbered accessors let callers loop over slots 0 to 3, and WithNormalizedWeights returns a
 * rescaled copy.
 */
using System;

namespace AldaLix
{
   /// <summary>
   /// Stores vertex skeletal animation data
   /// </summary>
   public struct SkeletalVert
   {
      /// <summary>
      /// Slot 0 of four: Index0 picks a bone and Weight0 gives its influence; slots 1 to 3 pair up
      /// the same way.
      /// </summary>
      public ushort Index0;
      public double Weight0;
      public ushort Index1;
      public double Weight1;
      public ushort Index2;
      public double Weight2;
      public ushort Index3;
      public double Weight3;

      /// <summary>
      /// Packs Index0 into the low byte and each later slot eight bits higher, so indices 1, 2, 3,
      /// 4 give 0x04030201.
      /// </summary>
      public uint GetIndicesAsUInt()
      {
         return (uint) Index3 << 24 | (uint) Index2 << 16 | (uint) Index1 << 8 | Index0;
      }

      /// <summary>
      /// Slots 0 to 3 map to Index0 to Index3; any other number throws ArgumentException, as in
      /// SetIndex, SetWeight and GetWeight.
      /// </summary>
      public ushort GetIndex( int num )
      {
         switch( num )
         {
         case 0:
            return Index0;
         case 1:
            return Index1;
         case 2:
            return Index2;
         case 3:
            return Index3;
         default:
            throw new ArgumentException( "num" );
         }
      }

      public void SetIndex( int num, ushort index )
      {
         switch( num )
         {
         case 0:
            Index0 = index;
            break;
         case 1:
            Index1 = index;
            break;
         case 2:
            Index2 = index;
            break;
         case 3:
            Index3 = index;
            break;
         default:
            throw new ArgumentException( "num" );
         }
      }

      public void SetWeight( int num, double weight )
      {
         switch( num )
         {
         case 0:
            Weight0 = weight;
            break;
         case 1:
            Weight1 = weight;
            break;
         case 2:
            Weight2 = weight;
            break;
         case 3:
            Weight3 = weight;
            break;
         default:
            throw new ArgumentException( "num" );
         }
      }

      public double GetWeight( int num )
      {
         switch( num )
         {
         case 0:
            return Weight0;
         case 1:
            return Weight1;
         case 2:
            return Weight2;
         case 3:
            return Weight3;
         default:
            throw new ArgumentException( "num" );
         }
      }

      /// <summary>
      /// Divides each weight by their sum and keeps the indices, so weights 2, 1, 1, 0 become 0.5,
      /// 0.25, 0.25, 0; if every weight is zero, each division is 0/0 and gives NaN.
      /// </summary>
      public SkeletalVert WithNormalizedWeights()
      {
         var totalWeight = Weight0 + Weight1 + Weight2 + Weight3;
         return new SkeletalVert
         {
            Index0 = Index0,
            Index1 = Index1,
            Index2 = Index2,
            Index3 = Index3,
            Weight0 = Weight0 / totalWeight, 
            Weight1 = Weight1 / totalWeight,
            Weight2 = Weight2 / totalWeight,
            Weight3 = Weight3 / totalWeight
         };
      }
   }
}
