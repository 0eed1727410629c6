using System.Reflection;

namespace Dorvetec.Subdermal.Commands
{
	/// <summary>
	/// Types of deep learning model.
	/// </summary>
	[Obfuscation(Exclude = true)]
	internal enum NeuralNetworkModelType
	{
		/// <summary>
		/// No value is specified for this type of model.
		/// </summary>
		Unspecified = 0,

		/// <summary>
		/// A value that may be any of the other types of model.
		/// </summary>
		Any,

		/// <summary>
		/// A feedforward neural network model.
		/// </summary>
		Feedforward,

		/// <summary>
		/// A standard interchange format for machine learning and artificial intelligence developed
		/// under the aegis of the Linux Foundation Research project.
		/// </summary>
		Onnx
	}
}
