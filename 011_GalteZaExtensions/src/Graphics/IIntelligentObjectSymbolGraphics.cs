namespace GalteZa.Graphics
{
	/// <summary>
	/// The symbol graphics of one object in the facility view.
	/// </summary>
	public interface IIntelligentObjectSymbolGraphics
	{
	}
}
