/*
 * Holds one property set per add-in instance and returns it from both GetProperties and
 * Properties.
 */
using OA = GalteZa;
using M = GalteZa.Extensions;

namespace App.ModelHelper
{
	class ModelHelperAddIn : M.IModelHelperAddInSchema
	{
		public  App.Definitions.AddInPropertySet GetProperties()
		{
			return _properties;
		}

		/// <summary>
		/// Both accessors return the same object, so changes made through either are shared.
		/// </summary>
		public M.IAddInProperties Properties { get { return this.GetProperties(); } }

		private readonly App.Definitions.AddInPropertySet _properties = new App.Definitions.AddInPropertySet();
	}
}
