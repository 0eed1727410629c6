using System.Text.RegularExpressions;

namespace App.OwnerGantt
{
	/// <summary>
	/// Represents a string that can be safely used in place of a C# identifier.
	/// </summary>
	/// <remarks>
	/// ASCII letters, digits, underscores and periods remain untouched. All other characters are replaced with __0xXXXX__ where
	/// XXXX is the hex number for the original character.
	/// 
	/// Strings emitted are prefixed with underscore if the starting character is not a letter or underscore.
	/// </remarks>
	internal readonly struct CodeIdentifier
	{
		/// <summary>
		/// The period counts as valid, so dotted names pass through unchanged, even though a period
		/// is not legal inside a single C# identifier.
		/// </summary>
		public static readonly Regex InvalidCharPattern = new Regex(@"[^a-zA-Z0-9_.]", RegexOptions.Compiled, System.TimeSpan.FromSeconds(5.0));

		private readonly string identifier;

		public CodeIdentifier(string str)
		{
			// Throws on an empty string, because str[0] does not exist there.
			if (!IsIdentifierStart(str[0]))
			{
				// The underscore is added before escaping. For example, "1a b" becomes
				// "_1a__0x20__b".
				str = "_" + str;
			}
			// Each UTF-16 code unit is escaped separately, so a surrogate pair yields two escapes.
			// {0:X} is not padded, so a space gives "__0x20__".
			identifier = InvalidCharPattern.Replace(str, match => string.Format("__0x{0:X}__", (ushort)match.Value[0]));
		}

		private static bool IsIdentifierStart(char c)
		{
			return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_';
		}

		public string Identifier
		{
			get { return identifier; }
		}

		/// <summary>
		/// The implicit conversion lets a raw string be passed wherever a CodeIdentifier is
		/// expected, and it escapes the string immediately.
		/// </summary>
		public static implicit operator CodeIdentifier(string str)
		{
			return new CodeIdentifier(str);
		}

		public override string ToString()
		{
			return Identifier;
		}
	}
}
