using System;

namespace GalteZa
{
    /// <summary>
    /// Values are explicit so that reordering the members cannot change them.
    /// </summary>
    public enum ExpressionDataFormat
    {
        Real = 0, //numbers less than 10^7 as a double
        Integer = 1, // numbers greater than = to 10^7 as a long
        Boolean = 2, //true or false
        DateTime = 3,
        TimeSpan = 4,
        String = 5,
        Color = 6, // table column definition sets color format
        NoValue = 7,
    }
}
