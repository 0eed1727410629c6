/*
 * Reads a column's values from the row's own Properties array; a null row gives null values.
 */
namespace App.Adapters
{
	internal class PropertyColumnDescriptor : Querying.ColumnDescriptor
	{
		public PropertyColumnDescriptor(BrideLin.DTO.TableColumnSchemaDTO aa) : base(aa) { }

		protected override BrideLin.DTO.TableRowDataPropertyValueDTO[] PropertyValuesFrom(BrideLin.DTO.TableRowDataDTO aa) => aa?.Properties;
	}
}
