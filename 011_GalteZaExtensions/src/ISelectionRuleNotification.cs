using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// The candidate a selection rule's choice was acted on, and why.
	/// </summary>
	public interface ISelectionRuleNotification
	{
		IExecutionContext Context { get; }
		SelectionRuleNotificationReason Reason { get; }
	}
}
