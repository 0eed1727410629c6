/*
 * Checks a repeat-group row's value: first with NameValidator, then for a clash with any other row
 * in the same repeat group.
 */
#pragma warning disable CS1591

namespace App.Properties
{
    using System.Linq;
    using global::AddInContexts;
    using global::App.Model;
    using global::Parsing;

    internal class RepeatGroupRow : PropertyInstance
    {
        public RepeatGroupRow(ArgumentNameProperty property, TableRow row)
            : base(property, row)
        {
        }

        /// <summary>
        /// Returns null when the value passes both checks, otherwise an error message; a
        /// NameValidator error is returned before the clash check runs.
        /// </summary>
        public override string CompileValue()
        {
            bc();
            this.o(HXF);
            string errorMessage = null;
            if (!NameValidator.TryValidateName(HXF, ref errorMessage))
            {
                return errorMessage;
            }

            var repeatGroup = BW().dvO;
            // A null dvO skips the clash check; rows are compared by reference, so only this row
            // itself is excluded.
            if (repeatGroup != null && repeatGroup.HXN.Cast<TableRow>().Where(IsOtherRow).Any(HasSameName))
            {
                return string.Format(ResourceStrings.kN(), HXJ);
            }

            return null;
        }

        private bool IsOtherRow(TableRow row)
        {
            return !ReferenceEquals(row, BW());
        }

        private bool HasSameName(TableRow row)
        {
            // Reads the cell in column Bv().dup of the other row.
            return row[Bv().dup].HXJ == HXJ;
        }
    }
}
