/*
 * Table column that is also a property definition, with a key flag and planning settings; it
 * redeclares DefaultString with new, so through ITableColumn it carries no Obsolete attribute.
 */
namespace GalteZa
{
	public interface ITableColumn : IPropertyDefinition
	{
		bool IsKey { get; set; }
		ITableColumnPlanningSettings PlanningSettings { get; }
		new string DefaultString { get; set; }
	}
}
