using AddInRegistry;
using AutoCompleteProviders;
using Parsing;

namespace App.FunctionBases
{
	/// <summary>
	/// The search half of the neural network model: the model, found under its facility's run, hands
	/// its name, and its description where the runner's facility owns it, to a search sink.
	/// </summary>
	internal abstract partial class NeuralNetworkModel : ISearchable
	{
		public string ProjectItemName()
		{
			return facility.Runtime.Name;
		}

		public void SubmitToSearch(ISearchSink sink, ExperimentRunner runner)
		{
			sink.SetSearchItem(this, SearchKeys.DPu, runner);
			if (IsOwnedBy(runner.GetFacilityModel()))
			{
				sink.SetSearchItem(this, SearchKeys.DPV, runner);
			}
		}
	}
}
