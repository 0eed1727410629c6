using System;
using GalteZa;

namespace GalteZa.Extensions
{
	/// <summary>
	/// Asks a list setting for its values; the handler reads the other settings and sets Values.
	/// </summary>
	public class ListAddInPropertyGetValuesEventArgs : EventArgs
	{
		public ListAddInPropertyGetValuesEventArgs(INamedDorvetecCollection<IAddInPropertyValue>[] hierarchicalProperties, INamedDorvetecCollection<IAddInPropertyValue> otherProperties, IFileServices fileServices, IAddInDataCache cache)
		{
			HierarchicalProperties = hierarchicalProperties;
			OtherProperties = otherProperties;
			FileServices = fileServices;
			Cache = cache;
		}

		/// <summary>
		/// The setting values of the levels above the list setting, the overall settings first.
		/// </summary>
		public INamedDorvetecCollection<IAddInPropertyValue>[] HierarchicalProperties { get; }
		/// <summary>
		/// The other setting values at the list setting's own level.
		/// </summary>
		public INamedDorvetecCollection<IAddInPropertyValue> OtherProperties { get; }
		public IFileServices FileServices { get; }
		public IAddInDataCache Cache { get; }
		/// <summary>
		/// The values of the list, set by the handler.
		/// </summary>
		public string[] Values { get; set; }
	}
}
