/*
 * Nine indices, three each for row, column and cell parts. Each index is group times three plus
 * part, so CellBody is 2*3+1, which is 7.
 */
namespace Csv
{
    internal struct ColumnIndices
    {
        public const int RowHeader = 0;
        public const int RowBody = 1;
        public const int RowFooter = 2;
        public const int ColumnHeader = 3;
        public const int ColumnBody = 4;
        public const int ColumnFooter = 5;
        public const int CellHeader = 6;
        public const int CellBody = 7;
        public const int CellFooter = 8;
    }
}
