/*
 * Describes the dashboards, table reports and model tables that a scenario's plan results offer.
 * The two derived classes share the base's id, name, definition file and trait parameters. The
 * table report also adds a data source.
 */
namespace BrideLin.DTO
{
    public class PlanResultsDashboardDTO
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public FileInfoDTO DefinitionFileInfo { get; set; }

        public string[] TraitParameters { get; set; }
    }

    /// <summary>
    /// Adds no members. The separate type lets ScenarioDTO keep dashboards apart from table
    /// reports.
    /// </summary>
    public class ScenarioPlanResultsDashboardDTO : PlanResultsDashboardDTO
    {
    }

    public class ScenarioPlanResultsTableReportDTO : PlanResultsDashboardDTO
    {
        public string DataSource { get; set; }
    }

    public class ScenarioPlanResultsModelTableDTO
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int Order { get; set; }

        public bool IsBound { get; set; }

        public bool IsAutomatic { get; set; }

        public bool HasExportBinding { get; set; }
    }
}
