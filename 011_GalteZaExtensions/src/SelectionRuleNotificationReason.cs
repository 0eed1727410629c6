namespace GalteZa.Extensions
{
	/// <summary>
	/// Why a selection rule is notified: the candidate it chose was selected, or the queue was.
	/// </summary>
	public enum SelectionRuleNotificationReason
	{
		CandidateSelected,
		QueueSelected
	}
}
