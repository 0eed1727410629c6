using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// A selection rule that is told when its choice is acted on.
	/// </summary>
	public interface ISelectionRuleNotifiable
	{
		void Notify(IExecutionContext context, ISelectionRuleNotification notification);
	}
}
