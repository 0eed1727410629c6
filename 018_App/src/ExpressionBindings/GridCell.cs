/*
 * Mutable value holding four integer coordinates: row, column, depth and index.
 */
using System;

namespace ExpressionBindings
{
    public struct GridCell
    {
        public Int32 Row;
        public Int32 Column;
        public Int32 Depth;
        public Int32 Index;
    }
}
