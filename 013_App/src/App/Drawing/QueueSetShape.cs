namespace App.Drawing
{
	/// <summary>
	/// A set of queues drawn in the facility view as one shape: the alignment and the no-shift
	/// option that the queue set menu commands read and set for the selected set shapes.
	/// </summary>
	internal class QueueSetShape
	{
		/// <summary>
		/// How the waiting objects are placed on the set's queues.
		/// </summary>
		public QueueShape.AlignmentType Alignment { get; set; }

		/// <summary>
		/// True when the waiting objects keep their places as others leave.
		/// </summary>
		public bool NoShift { get; set; }
	}
}
