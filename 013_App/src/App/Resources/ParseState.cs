/*
 * Plain data holders with public fields and no behaviour beyond constructors. The classes refer to
 * one another through fields: Items, Cells, Slots and TreeNodes link to neighbours, and Context
 * gathers many of them with arrays and delegate fields. The delegate types come from Callbacks.
 * Constructors preallocate fixed-size arrays and, for Item, assign a number from a shared static
 * counter.
 */
using System;
using System.Collections.Generic;

namespace App.Resources
{
    /// <summary>
    /// All fields start as null or zero until a caller assigns them.
    /// </summary>
    class ParseState
    {
        public Item Item = null;
        public TreeNode Node = null;
        public int Index = 0;
        public byte Flags = 0;
        public byte Mode = 0;
        public byte Kind = 0;
        public byte Phase = 0;
    }

    /// <summary>
    /// Values is allocated with three elements, so it is non-null after construction unless a
    /// caller replaces it.
    /// </summary>
    class SampleBuffer
    {
        public double[] Values = null;
        public object Tag = null;
        public SampleBuffer()
        {
            Values = new double[3];
        }
    }

    /// <summary>
    /// Source holds a CompareHandler delegate, which stays null until assigned.
    /// </summary>
    class LinkHolder
    {
        public TreeNode Link = null;
        public object Payload = null;
        public CompareHandler Source = null;
    }

    /// <summary>
    /// Binary node with untyped Value and Left and Right children.
    /// </summary>
    class TreeNode
    {
        public object Value = null;
        public TreeNode Left = null;
        public TreeNode Right = null;
    }

    class RangePair
    {
        public Item First = null;
        public Item Second = null;
    }

    class IndexedRef
    {
        public int Position = 0;
        public Item Owner = null;
        public ViewportEventHandler Cursor = null;
    }

    /// <summary>
    /// Five int constants with the values 6, 5, 4, 1 and 0.
    /// </summary>
    class Codes
    {
        public const int Level6 = 6;
        public const int Level5 = 5;
        public const int Level4 = 4;
        public const int Level1 = 1;
        public const int Level0 = 0;
    }

    /// <summary>
    /// Delegate types only. ArrayFillCallback and ArrayFillHandler share their first four
    /// parameters, and the handler adds an object. p3 is passed by ref, so a callee can replace the
    /// caller's object.
    /// </summary>
    class Callbacks
    {
        public delegate void ArrayFillCallback(
            double[] p0, 
            object[] p1, 
            float[] p2,
            ref object p3);

        public delegate void ByteCallback(byte p0);
        public delegate void VoidCallback();
        public delegate void UintCallback(uint p0);
        public delegate void UintNotifier(uint p0);
        public delegate void ObjectCallback(object p0); 
        internal delegate void UintObjectHandler(uint p0, object p1);
        internal delegate void ObjectPairHandler(object p0, object p1);
        internal delegate void UintObjectCallback(uint p0, object p1);
        internal delegate void PointHandler(Pair p0); 
        internal delegate void ByteObjectHandler(byte p0, object p1); 
        internal delegate void ObjectHandler(object p0); 
        internal delegate void ArrayFillHandler(
            double[] p0, 
            object[] p1, 
            float[] p2,
            ref object p3, 
            object p4);
    }

    /// <summary>
    /// Linked through Previous, Next and Child; Depth and Weight are bytes, so they hold 0 to 255.
    /// </summary>
    class Cell
    {
        public Cell Previous = null;
        public Item Item = null;
        public object Data = null;
        public Cell Child = null;
        public byte Depth = 0;
        public byte Weight = 0;
        public Cell Next = null;
    }

    /// <summary>
    /// Id takes the static counter's value before it is incremented, so the first Item gets 0, the
    /// next 1, and so on across every Item created.
    /// </summary>
    class Item
    {
        public static int InstanceCount = 0;
        public int Id;
        public Item Parent = null;
        public Item Sibling = null;
        public Item Left = null;
        public Item Right = null;
        public Slot Slot;
        public Cell CellRef;
        public ParseState State = null;
        public int Rank;

        public Item()
        {
            Id = Item.InstanceCount;
            Item.InstanceCount++;
        }
    }

    /// <summary>
    /// The constructor fills every field with a new object, so each Pair uses two Ids from
    /// Item.InstanceCount.
    /// </summary>
    class Pair
    {
        public Slot Slot;
        public Cell Cell;
        public Item First;
        public Item Second;
        public Pair()
        {
            Slot = new Slot();
            Cell = new Cell();
            First = new Item();
            Second = new Item();
        }
    }

    /// <summary>
    /// Arrays are created here; the three numeric arrays have three elements each.
    /// </summary>
    class Context
    {
        public ContextInput Input;
        public Item Root;
        public Pair Pair;
        public Callbacks.UintCallback UintHandler;
        public double[] Weights = null;
        public double[] Bias = null;
        public double[] Gains = null;
        public double Scale = 0;
        public uint Mask = 0;
        public byte Flag = 0;
        public LinkHolder Link = null;
        public global::Resources.ObservationBuffer<Slot> Queue = null;
        public Slot Head = null;
        public Callbacks.ArrayFillCallback ArrayHandler = null;
        public byte Kind = 0;
        public byte Level = 0;
        public Cell Cell = null;
        public Callbacks.UintNotifier UintNotifierField = null;
        public Callbacks.ByteCallback ByteCallbackField = null;
        public Callbacks.ObjectCallback ObjectCallbackField = null;
        public Callbacks.VoidCallback VoidCallbackField = null;
        public Callbacks.PointHandler PointHandlerField = null;
        public byte Phase = 0;
        public int Count = 0;
        public SampleBuffer[] Buffers = null;
        public Callbacks.UintObjectHandler UintObjectHandlerField = null;
        public Callbacks.ByteObjectHandler ByteObjectHandlerField = null;
        public Callbacks.ObjectPairHandler ObjectPairHandlerField = null;
        public Callbacks.ObjectHandler ObjectHandlerField = null;
        public Callbacks.UintObjectCallback UintObjectCallbackField = null;
        public object Payload = null;
        public Callbacks.ArrayFillHandler ArrayFillHandlerField = null;

        public Context()
        {
            Weights = new double[3]; 
            Bias = new double[3]; 
            Gains = new double[3];
            // Only the array of 100 is created; each SampleBuffer element is null until assigned.
            Buffers = new SampleBuffer[100];
        }
    }

    /// <summary>
    /// Linked to neighbours through Before and After; Samples is allocated with three elements, and
    /// Min, Max and Length start at zero.
    /// </summary>
    class Slot
    {
        public Slot Before = null;
        public Slot After = null;
        public Item Owner = null;
        public double[] Samples = null;
        public object Value = null;
        public double Min = 0;
        public double Max = 0;
        public int Length = 0;

        public Slot()
        {
            Samples = new double[3];
        }
    }

    /// <summary>
    /// The input a Context is given; like the other classes here it holds data only.
    /// </summary>
    class ContextInput
    {
    }
}
