using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// What a selection rule is initialized with.
	/// </summary>
	public interface ISelectionRuleInitializationData
	{
		IQueueState Queue { get; }
	}
}
