using System.Linq;
using System.Reflection;

namespace Dorvetec.Subdermal.NeuralNetworkTrainer
{
	/// <summary>
	/// Used to provide a reason a training was stopped.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum TrainingStopReason
	{
		/// <summary>
		/// The number of epochs specified to train the model was reached.
		/// </summary>
		MaxEpochsLimitReached,

		/// <summary>
		/// The early stopping patience number of epochs limit was reached.
		/// </summary>
		EarlyStoppingPatienceLimitReached,

		/// <summary>
		/// Training was explicitly stopped from outside the training process.
		/// </summary>
		Cancelled
	}
}
