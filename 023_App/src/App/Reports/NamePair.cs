/*
 * A mutable name and value pair of strings.
 */
namespace App.Reports
{
	internal class NamePair
	{
		public string Name { get; set; }

		public string Value { get; set; }

		public NamePair()
		{
		}
	}
}
