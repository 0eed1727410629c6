using GalteZa;

namespace GalteZa.Graphics
{
	/// <summary>
	/// The graphics of a model as drawn in its facility view.
	/// </summary>
	public interface IModelGraphics
	{
		/// <summary>Gets the symbol graphics drawn for the object, or null when it has none.</summary>
		IIntelligentObjectSymbolGraphics GetSymbolGraphicsFor(IIntelligentObject intelligentObject);
	}
}
