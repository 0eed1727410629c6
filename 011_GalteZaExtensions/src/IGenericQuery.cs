namespace GalteZa.Extensions
{
	/// <summary>
	/// Answers queries named by their first argument; null when the query is not known.
	/// </summary>
	public interface IGenericQuery
	{
		object Query(object[] args);
	}
}
