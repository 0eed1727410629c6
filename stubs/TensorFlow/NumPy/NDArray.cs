// Stand-in for TensorFlow.NET's Tensorflow.NumPy.NDArray: an array of floats with a shape, row-major.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Tensorflow.NumPy
{
    public class NDArray : IEnumerable<float>
    {
        internal readonly float[] Data;
        readonly long[] _shape;

        /// <summary>
        /// A two-dimensional array: rows by columns.
        /// </summary>
        public NDArray(float[,] values)
        {
            int rows = values.GetLength(0);
            int columns = values.GetLength(1);
            _shape = [rows, columns];
            Data = new float[rows * columns];
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                    Data[row * columns + column] = values[row, column];
            }
        }

        public NDArray(float[] values)
        {
            _shape = [values.Length];
            Data = (float[])values.Clone();
        }

        /// <summary>
        /// A scalar: no dimensions, one value.
        /// </summary>
        public NDArray(int value)
        {
            _shape = [];
            Data = [value];
        }

        internal NDArray(float[] data, long[] shape)
        {
            Data = data;
            _shape = shape;
        }

        public int ndim => _shape.Length;

        public long[] dims => (long[])_shape.Clone();

        /// <summary>
        /// The values as an array of the same shape and of the given element type.
        /// </summary>
        public Array ToMultiDimArray<T>()
        {
            int[] lengths = Array.ConvertAll(_shape, length => (int)length);
            Array result = Array.CreateInstance(typeof(T), lengths);
            int[] index = new int[lengths.Length];
            for (int flat = 0; flat < Data.Length; flat++)
            {
                int rest = flat;
                for (int dimension = lengths.Length - 1; dimension >= 0; dimension--)
                {
                    index[dimension] = rest % lengths[dimension];
                    rest /= lengths[dimension];
                }
                result.SetValue(Convert.ChangeType(Data[flat], typeof(T)), index);
            }
            return result;
        }

        /// <summary>
        /// The values in row-major order.
        /// </summary>
        public IEnumerator<float> GetEnumerator()
        {
            return ((IEnumerable<float>)Data).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
