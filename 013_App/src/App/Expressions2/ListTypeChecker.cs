using Dorvetec;

namespace App.Expressions2
{
	/// <summary>
	/// Whether a list of one type can stand where a list of another is expected: a list is
	/// accepted for its own type, and node and transporter lists, whose items are objects, also
	/// where an object list is expected.
	/// </summary>
	internal static class ListTypeChecker
	{
		public static bool AreCompatible(ListType actual, ListType expected)
		{
			return actual == expected || (expected == ListType.Object && actual != ListType.String);
		}

		public static bool A(ListType actual, ListType expected) => AreCompatible(actual, expected);

		/// <summary>
		/// Whether a list of the given type holds items of the item type.
		/// </summary>
		public static bool Includes(ListType listType, ListType itemType) => AreCompatible(listType, itemType);
	}
}
