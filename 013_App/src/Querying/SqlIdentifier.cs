using System;
using System.Text.RegularExpressions;

namespace Querying
{
    /// <summary>
    /// A table, column or schema name placed into SQL text. Only letters, numbers and underscores
    /// are kept; every other character becomes an underscore, so the name can stand in a statement
    /// as it is ("FROM main.{table}") or bracketed ("[{column}]").
    /// </summary>
    readonly struct SqlIdentifier : IEquatable<SqlIdentifier>
    {
        public static readonly Regex InvalidCharactersRegex = new Regex("[^A-Za-z0-9_]", RegexOptions.Compiled);

        private readonly string _sanitized;

        public SqlIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("An identifier needs a name", nameof(name));
            }
            _sanitized = InvalidCharactersRegex.Replace(name, "_");
        }

        public string TableNameSanitized => _sanitized;

        public string A() => _sanitized;

        public static explicit operator SqlIdentifier(string name) => new SqlIdentifier(name);

        public bool Equals(SqlIdentifier other) => string.Equals(_sanitized, other._sanitized, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => obj is SqlIdentifier other && Equals(other);

        public override int GetHashCode() => _sanitized == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_sanitized);

        public override string ToString() => _sanitized;
    }
}
