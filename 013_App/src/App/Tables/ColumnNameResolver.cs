using System.Collections.Generic;
using System.Text;
using Csv;
using GalteZa.Extensions;

namespace App.Tables
{
    /// <summary>
    /// Matches the columns of imported grid data to a table's columns by name, and turns a source
    /// column's name into a valid column name (letters, digits and underscores, not a number).
    /// </summary>
    internal static class ColumnNameResolver
    {
        /// <summary>
        /// The index of the source column the table column is named after: its name, or the valid
        /// name made from it, equals the table column's name (case does not matter); -1 for none.
        /// </summary>
        public static int IndexOf(List<GridDataColumnInfo> columns, string name)
        {
            int index = columns.FindIndex(column => NameComparer.AreEqual(column.Name, name));
            if (index < 0)
                index = columns.FindIndex(column => NameComparer.AreEqual(MakeValidName(column.Name), name));
            return index;
        }

        /// <summary>
        /// Each character that is not a letter, digit or underscore becomes an underscore; a name
        /// that would read as a number ("123", "1e5") gets a leading underscore, and an empty name
        /// becomes "Column".
        /// </summary>
        public static string MakeValidName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return "Column";
            StringBuilder builder = new StringBuilder(name.Trim().Length);
            foreach (char c in name.Trim())
                builder.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
            string result = builder.ToString();
            if (char.IsDigit(result[0]) && IsNumber(result))
                result = "_" + result;
            return result;
        }

        private static bool IsNumber(string name)
        {
            // The names the model's name check rejects: all digits, or a digit, 'e' and digits.
            int i = 0;
            while (i < name.Length && char.IsDigit(name[i]))
                i++;
            if (i == name.Length)
                return true;
            if (i == 1 && name[i] == 'e' && i + 1 < name.Length)
            {
                for (int j = i + 1; j < name.Length; j++)
                {
                    if (!char.IsDigit(name[j]))
                        return false;
                }
                return true;
            }
            return false;
        }
    }
}
