namespace DdmrpCalculators
{
    using DdmrpCalculators.Properties;
    using System;
    using System.Data;

    /// <summary>
    /// Provides extensions to the <see cref="DataRow"/> class.
    /// </summary>
    public static class DataRowExtensions
    {
        /// <summary>
        /// Makes a <see cref="Convert.ToDateTime"/> value and returns its <see cref="DateTime.Date"/>.
        /// </summary>
        /// <param name="dataRow">The <see cref="DataRow"/> row.</param>
        /// <param name="column">The <see cref="DataColumn"/> column.</param>
        /// <returns>The date.</returns>
        public static DateTime ConvertToDate(this DataRow dataRow, DataColumn column)
        {
            return Convert.ToDateTime(dataRow[column]).Date;
        }

        /// <summary>
        /// Tries to convert to a non-negative <see langword="double"/> value.
        /// </summary>
        /// <param name="dataRow">The <see cref="DataRow"/> row.</param>
        /// <param name="column">The <see cref="DataColumn"/> column.</param>
        /// <param name="value">Returns the value.</param>
        /// <param name="failureMessage"></param>
        /// <returns><see langword="true"/> if the conversion succeeded; otherwise, <see langword="false"/>.</returns>
        public static bool TryConvertToNonNegativeDouble(this DataRow dataRow, DataColumn column, out double value, out string failureMessage)
        {
            failureMessage = null;
            try
            {
                value = Convert.ToDouble(dataRow[column]);
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                // An empty or unreadable cell is reported in the same way as NaN.
                value = double.NaN;
            }

            // NaN is rejected explicitly because it fails every comparison and would otherwise get
            // through the range check.
            if (double.IsNaN(value) || value < 0)
            {
                failureMessage = string.Format(Resources.Error_InvalidNonNegativeDouble,
                                               value.ToString(),
                                               dataRow.Table.TableName + "[" + (dataRow.Table.Rows.IndexOf(dataRow) + 1).ToString() + "]." + column.ColumnName);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries to convert to a positive <see langword="double"/> value.
        /// </summary>
        /// <param name="dataRow">The <see cref="DataRow"/> row.</param>
        /// <param name="column">The <see cref="DataColumn"/> column.</param>
        /// <param name="value">Returns the value.</param>
        /// <param name="failureMessage"></param>
        /// <returns><see langword="true"/> if the conversion succeeded; otherwise, <see langword="false"/>.</returns>
        public static bool TryConvertToPositiveDouble(this DataRow dataRow, DataColumn column, out double value, out string failureMessage)
        {
            failureMessage = null;
            try
            {
                value = Convert.ToDouble(dataRow[column]);
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                // An empty or unreadable cell is reported in the same way as NaN.
                value = double.NaN;
            }

            if (double.IsNaN(value) || value <= 0)
            {
                failureMessage = string.Format(Resources.Error_InvalidPositiveDouble,
                                               value.ToString(),
                                               dataRow.Table.TableName + "[" + (dataRow.Table.Rows.IndexOf(dataRow) + 1).ToString() + "]." + column.ColumnName);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries to convert to a non-negative integer value.
        /// </summary>
        /// <param name="dataRow">The <see cref="DataRow"/> row.</param>
        /// <param name="column">The <see cref="DataColumn"/> column.</param>
        /// <param name="value">Returns the value.</param>
        /// <param name="failureMessage"></param>
        /// <returns><see langword="true"/> if the conversion succeeded; otherwise, <see langword="false"/>.</returns>
        public static bool TryConvertToNonNegativeInteger(this DataRow dataRow, DataColumn column, out int value, out string failureMessage)
        {
            failureMessage = null;
            // The value is parsed as text, so a double such as 2.5 is rejected and not truncated,
            // and DBNull becomes an empty string that fails to parse.
            string text = Convert.ToString(dataRow[column]);

            if (!int.TryParse(text, out value) || value < 0)
            {
                failureMessage = string.Format(Resources.Error_InvalidNonNegativeInteger,
                                               text,
                                               dataRow.Table.TableName + "[" + (dataRow.Table.Rows.IndexOf(dataRow) + 1).ToString() + "]." + column.ColumnName);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries to convert to a positive integer value.
        /// </summary>
        /// <param name="dataRow">The <see cref="DataRow"/> row.</param>
        /// <param name="column">The <see cref="DataColumn"/> column.</param>
        /// <param name="value">Returns the value.</param>
        /// <param name="failureMessage"></param>
        /// <returns><see langword="true"/> if the conversion succeeded; otherwise, <see langword="false"/>.</returns>
        public static bool TryConvertToPositiveInteger(this DataRow dataRow, DataColumn column, out int value, out string failureMessage)
        {
            failureMessage = null;
            string text = Convert.ToString(dataRow[column]);

            if (!int.TryParse(text, out value) || value <= 0)
            {
                failureMessage = string.Format(Resources.Error_InvalidPositiveInteger,
                                               text,
                                               dataRow.Table.TableName + "[" + (dataRow.Table.Rows.IndexOf(dataRow) + 1).ToString() + "]." + column.ColumnName);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries to convert to an <see cref="AduCalculationType"/> value.
        /// </summary>
        /// <param name="dataRow">The <see cref="DataRow"/> row.</param>
        /// <param name="column">The <see cref="DataColumn"/> column.</param>
        /// <param name="value">Returns the value.</param>
        /// <param name="failureMessage"></param>
        /// <returns><see langword="true"/> if the conversion succeeded; otherwise, <see langword="false"/>.</returns>
        public static bool TryConvertToAduCalculationType(this DataRow dataRow, DataColumn column, out AduCalculationType value, out string failureMessage)
        {
            failureMessage = null;
            string text = Convert.ToString(dataRow[column]);

            // Matching ignores letter case; note that Enum.TryParse also accepts numeric strings.
            if (!Enum.TryParse(text, ignoreCase: true, out value))
            {
                failureMessage = string.Format(Resources.Error_InvalidAduCalculationType,
                                               text,
                                               dataRow.Table.TableName + "[" + (dataRow.Table.Rows.IndexOf(dataRow) + 1).ToString() + "]." + column.ColumnName);

                return false;
            }

            return true;
        }
    }
}
