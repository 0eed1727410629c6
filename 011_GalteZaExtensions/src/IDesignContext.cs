using System.Collections.Generic;
using GalteZa;
using GalteZa.Graphics;

namespace GalteZa.Extensions
{
	/// <summary>
	/// What a design add-in works on: the active project, model, experiment and selection.
	/// </summary>
	public interface IDesignContext
	{
		IModel ActiveModel { get; }
		IDravoTra ActiveProject { get; }
		IExperiment ActiveExperiment { get; }
		IModelGraphics ActiveModelGraphics { get; }
		IEnumerable<IIntelligentObject> ActiveModelSelectedObjects { get; }
		/// <summary>Runs a command of the window by name, with an optional argument.</summary>
		void ExecuteUICommand(string commandName, object argument);
	}
}
