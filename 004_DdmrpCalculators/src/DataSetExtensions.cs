namespace DdmrpCalculators
{
    using DdmrpCalculators.Properties;
    using System;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// Provides extensions to the <see cref="DataSet"/> class.
    /// </summary>
    public static class DataSetExtensions
    {
        /// <summary>
        /// Tries to add a relation to the data set.
        /// </summary>
        /// <param name="dataSet">The <see cref="DataSet"/> data set.</param>
        /// <param name="parentColumns">An array of parent columns.</param>
        /// <param name="childColumns">An array of child columns.</param>
        /// <param name="relation">Returns the newly added relation.</param>
        /// <param name="failureMessage"></param>
        /// <returns><see langword="true"/> if the relation was added; otherwise, <see langword="false"/>.</returns>
        public static bool TryAddRelation(this DataSet dataSet, DataColumn[] parentColumns, DataColumn[] childColumns, out DataRelation relation, out string failureMessage)
        {
            relation = null;
            failureMessage = null;

            try
            {
                // Any exception from the data set, such as mismatched column types or existing
                // values that break the relation, becomes a failure message.
                relation = dataSet.Relations.Add(parentColumns, childColumns);
            }
            catch (Exception e)
            {
                failureMessage = string.Format(Resources.Error_FailedToAddDataRelation,
                                               string.Join(",", parentColumns.Select(c => c.Table.TableName + "." + c.ColumnName)),
                                               string.Join(",", childColumns.Select(c => c.Table.TableName + "." + c.ColumnName)),
                                               e.Message);

                return false;
            }

            return true;
        }
    }
}
