/*
 * Wraps an ONNX Runtime tensor so callers can read its length and read or write elements as double
 * whatever its numeric element type. The element type is captured once at construction, and each
 * method switches on it to pick the matching Tensor<T> view. Types outside the switch fall to
 * defaults: length 0, NaN on read, and writes ignored. Empty holds no tensor and takes those
 * defaults.
 */
using System;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace App.Collections
{
    internal readonly struct TensorValue
    {
        private readonly TensorBase _tensor;
        /// <summary>
        /// Cached so each call picks its branch without asking the tensor for its type again.
        /// </summary>
        private readonly TensorElementType _elementType;

        public TensorValue(TensorBase tensor)
        {
            this._tensor = tensor;

            // Without a tensor the value is treated as an unlisted element type
            this._elementType = tensor != null ? tensor.GetTypeInfo().ElementType : TensorElementType.String;
        }

        public Tensor<T> AsTensor<T>()
        {
            // The as cast gives null when T does not match; the switches below pick T from the
            // stored element type, so their casts match.
            return this._tensor as Tensor<T>;
        }

        /// <summary>
        /// Length is a long and is cast to int, so a tensor with more than int.MaxValue elements
        /// does not fit the result.
        /// </summary>
        public int GetLength()
        {
            switch (this._elementType)
            {
                case TensorElementType.Float: return (int)AsTensor<float>().Length;
                case TensorElementType.Double: return (int)AsTensor<double>().Length;
                case TensorElementType.Int8: return (int)AsTensor<sbyte>().Length;
                case TensorElementType.Int16: return (int)AsTensor<short>().Length;
                case TensorElementType.Int32: return (int)AsTensor<int>().Length;
                case TensorElementType.Int64: return (int)AsTensor<long>().Length;
                case TensorElementType.UInt8: return (int)AsTensor<byte>().Length;
                case TensorElementType.UInt16: return (int)AsTensor<ushort>().Length;
                case TensorElementType.UInt32: return (int)AsTensor<uint>().Length;
                case TensorElementType.UInt64: return (int)AsTensor<ulong>().Length;
                case TensorElementType.Bool: return (int)AsTensor<bool>().Length;
                default: return 0;
            }
        }

        /// <summary>
        /// Reads by flat index; Bool becomes 1.0 or 0.0, and 64-bit integers can lose precision
        /// once widened to double.
        /// </summary>
        public double GetValue3(int index)
        {
            switch (this._elementType)
            {
                case TensorElementType.Float: return AsTensor<float>().GetValue(index);
                case TensorElementType.Double: return AsTensor<double>().GetValue(index);
                case TensorElementType.Int8: return AsTensor<sbyte>().GetValue(index);
                case TensorElementType.Int16: return AsTensor<short>().GetValue(index);
                case TensorElementType.Int32: return AsTensor<int>().GetValue(index);
                case TensorElementType.Int64: return AsTensor<long>().GetValue(index);
                case TensorElementType.UInt8: return AsTensor<byte>().GetValue(index);
                case TensorElementType.UInt16: return AsTensor<ushort>().GetValue(index);
                case TensorElementType.UInt32: return AsTensor<uint>().GetValue(index);
                case TensorElementType.UInt64: return AsTensor<ulong>().GetValue(index);
                case TensorElementType.Bool: return Convert.ToDouble(AsTensor<bool>().GetValue(index));
                default: return double.NaN;
            }
        }

        /// <summary>
        /// Narrowing casts truncate toward zero, so 2.7 is stored as 2 in an Int32 tensor; for
        /// Bool, any nonzero value such as 0.5 is stored as true.
        /// </summary>
        public void SetValue2(int index, double value)
        {
            switch (this._elementType)
            {
                case TensorElementType.Float: AsTensor<float>().SetValue(index, (float)value); break;
                case TensorElementType.Double: AsTensor<double>().SetValue(index, value); break;
                case TensorElementType.Int8: AsTensor<sbyte>().SetValue(index, (sbyte)value); break;
                case TensorElementType.Int16: AsTensor<short>().SetValue(index, (short)value); break;
                case TensorElementType.Int32: AsTensor<int>().SetValue(index, (int)value); break;
                case TensorElementType.Int64: AsTensor<long>().SetValue(index, (long)value); break;
                case TensorElementType.UInt8: AsTensor<byte>().SetValue(index, (byte)value); break;
                case TensorElementType.UInt16: AsTensor<ushort>().SetValue(index, (ushort)value); break;
                case TensorElementType.UInt32: AsTensor<uint>().SetValue(index, (uint)value); break;
                case TensorElementType.UInt64: AsTensor<ulong>().SetValue(index, (ulong)value); break;
                case TensorElementType.Bool: AsTensor<bool>().SetValue(index, Convert.ToBoolean(value)); break;
                // Unlisted element types, including the one Empty carries, make this a no-op.
                default: break;
            }
        }

        /// <summary>
        /// Its null tensor makes GetLength return 0 and GetValue3 return NaN without ever touching
        /// a tensor.
        /// </summary>
        public static readonly TensorValue Empty = new TensorValue(null);
    }
}
