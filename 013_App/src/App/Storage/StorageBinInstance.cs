/*
 * Represents one storage bin placed in a model. It holds references to its three capacity
 * expression properties, binds them by position from the shared property group, and creates a
 * StorageRunSpaceBase for each simulation run.
 */
using AddInRegistry;
using App.Elements;
using App.Facility;
using Dorvetec.DorvetecEnums;

namespace App.Storage
{
	// Begin StorageBinRunSpace.cs
	internal class StorageBinInstance : Element
	{
		#region Member Fields and properties
		private ExpressionProperty volumeCapacityProperty;
		private ExpressionProperty weightCapacityProperty;
		private ExpressionProperty totalCapacityProperty;

		public ExpressionProperty GetVolumeCapacityProperty()
		{
			return volumeCapacityProperty;
		}
		private void SetVolumeCapacityProperty(ExpressionProperty value)
		{
			volumeCapacityProperty = value;
		}
		public ExpressionProperty GetWeightCapacityProperty()
		{
			return weightCapacityProperty;
		}
		private void SetWeightCapacityProperty(ExpressionProperty value)
		{
			weightCapacityProperty = value;
		}
		public ExpressionProperty GetTotalCapacityProperty()
		{
			return totalCapacityProperty;
		}
		private void SetTotalCapacityProperty(ExpressionProperty value)
		{
			totalCapacityProperty = value;
		}
		#endregion
		#region Initializations
		public StorageBinInstance(StorageBinElement defin, string nameIn, ElementScope scopeIn) : base(defin, nameIn, scopeIn) { }
		/// <summary>
		/// The base class binds its own properties first and returns the next free index. This
		/// method then takes three consecutive entries in the same volume, weight, total order in
		/// which StorageBinElement adds them, and returns the index after them so that a subclass
		/// could continue from there.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int p)
		{
			p = base.BindPropertyInstanceReferences(p);
			SetVolumeCapacityProperty((ExpressionProperty)propertyGroup[p++]);
			SetWeightCapacityProperty((ExpressionProperty)propertyGroup[p++]);
			SetTotalCapacityProperty((ExpressionProperty)propertyGroup[p++]);
			return p;
		}
		#endregion
		#region replaceObjects Elements
		/// <summary>
		/// Each call creates a new run space for the given container and run, and that run space is
		/// what the StorageBinElement functions cast and read.
		/// </summary>
		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace container, SimulationRun run)
		{
			return new StorageRunSpaceBase(container, run, this);
		}
		#endregion
		public override int IconIndex
		{
			get
			{ return 28; }
		}

	}
	// End StorageBinRunSpace.cs
}
