using System;

namespace GalteZa.Extensions
{
	/// <summary>
	/// A setting chosen from a list.
	/// </summary>
	public interface IListAddInProperty : IAddInProperty
	{
		/// <summary>Raised to fill the list from the other settings.</summary>
		event EventHandler<ListAddInPropertyGetValuesEventArgs> GetValues;
	}
}
