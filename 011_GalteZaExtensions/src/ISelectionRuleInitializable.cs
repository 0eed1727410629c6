using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// A selection rule that is told about the queue it selects from before it is used.
	/// </summary>
	public interface ISelectionRuleInitializable
	{
		void Initialize(IExecutionContext context, ISelectionRuleInitializationData data);
	}
}
