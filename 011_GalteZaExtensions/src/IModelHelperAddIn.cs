using System;
using System.Drawing;

namespace GalteZa.Extensions
{
	/// <summary>
	/// An add-in enabled per model, whose instance follows the model's events through its context.
	/// </summary>
	public interface IModelHelperAddIn
	{
		string Name { get; }
		string Description { get; }
		Image Icon { get; }
		Guid UniqueID { get; }
		/// <summary>Where the add-in may run.</summary>
		ModelAddInEnvironment AddInEnvironment { get; }
		void DefineSchema(IModelHelperAddInSchema schema);
		/// <summary>Creates the instance for a model; disposing it disables the add-in.</summary>
		IDisposable CreateInstance(IModelHelperContext context);
	}
}
