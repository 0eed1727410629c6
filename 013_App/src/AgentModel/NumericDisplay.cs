namespace AgentModel
{
	/// <summary>
	/// A numeric display in the facility view: shows a number as text, drawn at a text scale the
	/// property panel edits.
	/// </summary>
	internal class NumericDisplay
	{
		private double textScale = 1.0;

		/// <summary>
		/// The scale the number's text is drawn at.
		/// </summary>
		public double GetTextScale()
		{
			return textScale;
		}

		public void SetTextScale(double value)
		{
			textScale = value;
		}
	}
}
