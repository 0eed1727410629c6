namespace App.Validation
{
	internal class StateRunSpaceHost : Harvesting.ModelItem, GridDataImport.IGridItemSource
	{
      public StateRunSpaceHost (Harvesting.ModelItemBase item, Numeric.HostOptions options)
         : base (item, options)
      {
      }

		public override global::App.Model.StateRunSpace CreateStateRunSpace (global::App.Elements.ElementRunSpace evaluationResult)
		{
         // Each call builds a new run space bound to this host and the given result.
         return new EntityBehaviors.RunSpaceInstance (this, evaluationResult);
		}
	}
} // namespace
