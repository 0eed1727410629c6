using GalteZa;

namespace App.Tables.Columns
{
    /// <summary>
    /// A log expression as the Gantt views show it: a usage column named after it, its values
    /// formatted by its data format and unit type. Key identifies the expression, so a column is
    /// added or removed once per key.
    /// </summary>
    internal interface ILogExpressionInfo
    {
        ExpressionDataFormat DataFormat { get; }

        DorvetecUnitType UnitType { get; }

        object Key { get; }

        string Name { get; }
    }
}
