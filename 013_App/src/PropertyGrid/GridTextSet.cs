/*
 * Holds three independent texts (primary, secondary and tertiary), each read and written through
 * its own get and set pair. Each text is null until it is set.
 */
using Dorvetec.DorvetecEnums;

namespace PropertyGrid
{
	internal class GridTextSet
	{
		public string GetPrimaryText()
		{
			return this.primaryText;
		}

		public void SetPrimaryText(string text)
		{
			this.primaryText = text;
		}

		public string GetSecondaryText()
		{
			return this.secondaryText;
		}

		public void SetSecondaryText(string text)
		{
			this.secondaryText = text;
		}

		public string GetTertiaryText()
		{
			return this.tertiaryText;
		}

		public void SetTertiaryText(string text)
		{
			this.tertiaryText = text;
		}

		private string primaryText;

		private string secondaryText;

		private string tertiaryText;
	}
}
