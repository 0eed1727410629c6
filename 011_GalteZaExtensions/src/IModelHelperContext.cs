using System.Collections.Generic;
using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// The model a model helper add-in instance serves, its setting values and the model's events.
	/// </summary>
	public interface IModelHelperContext
	{
		IDravoTra Project { get; }
		IModel Model { get; }
		string ProjectFileName { get; }
		IEnumerable<IAddInPropertyValue> PropertyValues { get; }
		ModelAddInEnvironment AddInEnvironment { get; }
		IFileServices FileServices { get; }
		event ModelSavedDelegate ModelSaved;
		event ModelPublishedDelegate ModelPublished;
		/// <summary>Raised before a plan runs; the handler may cancel it.</summary>
		event ModelPlanRunStartingDelegate ModelPlanRunStarting;
		event ModelPlanRunEndedDelegate ModelPlanRunEnded;
		/// <summary>Raised before tables are imported; the handler may cancel the import.</summary>
		event ModelTablesImportingDelegate ModelTablesImporting;
		/// <summary>Raised before one table is imported; the handler may cancel it.</summary>
		event ModelTableImportingDelegate ModelTableImporting;
		event ModelTableImportedDelegate ModelTableImported;
		event ModelTablesImportedDelegate ModelTablesImported;
	}
}
