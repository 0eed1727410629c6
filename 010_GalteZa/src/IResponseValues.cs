/*
 * Read-only lookup of a scenario's response values by response name.
 */
namespace GalteZa
{
	public interface IResponseValues
	{
		double this[System.String responseName] { get; }
	}
}
