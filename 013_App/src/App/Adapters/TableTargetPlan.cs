using BrideLin.DTO;

namespace App.Adapters
{
	internal abstract class TableTargetPlan : Querying.TargetDescriptor
	{
		protected TableTargetPlan(TableTargetSchemaDTO schema, string name) : base(schema, name)
		{
		}
		public override string Category
		{
			get
			{
				string tableName = this.GetTargetSchema().Name;
				// Display name wins when non-empty; otherwise the plain table name is used, so a
				// null display name never reaches the category.
				if (!string.IsNullOrEmpty(this.GetTargetSchema().DisplayName))
				{
					tableName = this.GetTargetSchema().DisplayName;
				}
				// The table name alone is split into words; e.g. "Sales" yields "Sales - Plan".
				return string.Format("{0} - Plan", App.ResourceLocations.CsvEscaping.A(tableName));
			}
		}
	}
}
