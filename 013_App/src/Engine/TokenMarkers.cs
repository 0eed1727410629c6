/*
 * Single-character markers kept as named constants: punctuation marks plus the uppercase letters
 * R, V, U, S, E, A and Q.
 */
namespace Engine
{
	static class TokenMarkers
	{
		public const char Bang = '!';
		public const char At = '@';
		/// <summary>
		/// Because this is a field, TokenMarkers.Equals names the '=' character and not the
		/// inherited object.Equals.
		/// </summary>
		public const char Equals = '=';
		public const char OpenBracket = '[';
		public const char Hash = '#';
		public const char Minus = '-';
		public const char Dollar = '$';
		public const char Percent = '%';
		public const char Ampersand = '&';
		public const char OpenParenSymbol = '(';
		public const char Tilde = '~';
		public const char Star = '*';
		public const char Semicolon = ';';
		/// <summary>
		/// The letter markers are uppercase, and char comparison is case-sensitive, so 'r' does not
		/// match RecordMarker.
		/// </summary>
		public const char RecordMarker = 'R';
		public const char Underscore = '_';
		public const char Caret = '^';
		public const char Less = '<';
		public const char Greater = '>';
		public const char CloseBracket = ']';
		public const char VersionMarker = 'V';
		public const char Question = '?';
		public const char UnitMarker = 'U';
		public const char StateMarker = 'S';
		public const char ExponentMarker = 'E';
		public const char AnyMarker = 'A';
		public const char QuoteMarker = 'Q';
		public const char Colon = ':';
	}
}
