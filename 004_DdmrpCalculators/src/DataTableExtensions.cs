namespace DdmrpCalculators
{
    using DdmrpCalculators.Properties;
    using System;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// Provides extensions to the <see cref="DataTable"/> class.
    /// </summary>
    public static class DataTableExtensions
    {
        /// <summary>
        /// Tries to add a unique constraint to the data table.
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="columns">An array of <see cref="DataColumn"/> columns participating in the constraint.</param>
        /// <param name="isPrimaryKey"><see langword="true"/> if this constraint is the primary key; otherwise, <see langword="false"/>.</param>
        /// <param name="constraint">Returns the new <see cref="UniqueConstraint"/>.</param>
        /// <param name="failureMessage"></param>
        /// <returns><see langword="true"/> if the constraint was added; otherwise, <see langword="false"/>.</returns>
        public static bool TryAddUniqueConstraint(this DataTable dataTable, DataColumn[] columns, bool isPrimaryKey, out UniqueConstraint constraint, out string failureMessage)
        {
            constraint = null;
            failureMessage = null;

            try
            {
                // Existing duplicate values make this throw, and the exception is turned into a
                // false return with the offending columns named.
                constraint = dataTable.Constraints.Add(string.Empty, columns, isPrimaryKey) as UniqueConstraint;
            }
            catch (Exception e)
            {
                failureMessage = string.Format(Resources.Error_FailedToAddUniqueConstraint,
                                               string.Join(",", columns.Select(c => c.Table.TableName + "." + c.ColumnName)),
                                               e.Message);

                return false;
            }

            return true;
        }
    }
}
