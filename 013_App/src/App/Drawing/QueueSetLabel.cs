namespace App.Drawing
{
	/// <summary>
	/// A queue set's label in the facility view: the alignment its queues use, shared with the
	/// queue's own alignment type, and its "no shift" option.
	/// </summary>
	internal class QueueSetLabel
	{
		private QueueShape.AlignmentType alignment;
		private bool noShift;

		/// <summary>
		/// The alignment of the objects in the queue set.
		/// </summary>
		public QueueShape.AlignmentType GetAlignment()
		{
			return alignment;
		}

		public void SetAlignment(QueueShape.AlignmentType value)
		{
			alignment = value;
		}

		/// <summary>
		/// True when the objects keep their places as others leave ("no shift").
		/// </summary>
		public bool GetNoShift()
		{
			return noShift;
		}

		public void SetNoShift(bool value)
		{
			noShift = value;
		}
	}
}
