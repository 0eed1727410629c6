/*
 * Reads a column's values from a row's inner-join values. A non-null row is first passed through
 * the held table's A, and the lookup runs on the row that A returns.
 */
namespace App.Adapters
{
	internal class JoinedColumnDescriptor : Querying.ColumnDescriptor
	{
		private readonly Querying.QueryTable table;
		public JoinedColumnDescriptor(Querying.QueryTable aa, BrideLin.DTO.TableColumnSchemaDTO ab) : base(ab)
		{
			this.table = aa;
		}
		private Querying.QueryTable GetTable() => this.table;

		protected override BrideLin.DTO.TableRowDataDTO TableRowDataFrom(object aa)
		{
			var value = base.TableRowDataFrom(aa);
			if (value != null) return this.GetTable().A(value);
			return value;
		}
		protected override BrideLin.DTO.TableRowDataPropertyValueDTO[] PropertyValuesFrom(BrideLin.DTO.TableRowDataDTO aa) => aa?.InnerJoinValues;
	}
}
