namespace DdmrpCalculators
{
    using GalteZa.Extensions;
    using System;
    using System.Globalization;

    /// <summary>
    /// Represents a grid data record in the local table exporter.
    /// </summary>
    public class GridDataRecord : IGridDataRecord
    {
        private readonly object[] _values;

        public GridDataRecord(object[] values)
        {
            _values = values;
        }

        /// <summary>
        /// Dates are formatted in the current culture and everything else in the invariant culture;
        /// a null value would throw on GetType.
        /// </summary>
        public string this[int index] => Convert.ToString(_values[index], _values[index].GetType() == typeof(DateTime) ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture);
    }
}
