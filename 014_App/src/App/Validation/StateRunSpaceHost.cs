using ModelItem = App.Model.StateValueProperty;
using ModelItemBase = App.Model.StateVariable2;
using HostOptions = App.Model.StateValueList;
using IGridItemSource = PropertyGrid.IGridItemProvider;

namespace App.Validation
{
	internal class StateRunSpaceHost : ModelItem, IGridItemSource
	{
      public StateRunSpaceHost (ModelItemBase item, HostOptions options)
         : base (item, options)
      {
      }

		public override global::App.Model.StateRunSpace CreateStateRunSpace (global::App.Elements.ElementRunSpace evaluationResult)
		{
         // Each call builds a new run space bound to this host and the given result.
         return new global::App.Expressions2.ListValueStore (this, evaluationResult);
		}
	}
} // namespace
