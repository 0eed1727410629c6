namespace Dorvetec.Subdermal.Commands
{
	/// <summary>
	/// One data source in the list the additional dashboard data sources dialog shows: its name,
	/// and whether it is checked, which the dialog edits in place.
	/// </summary>
	internal class DashboardDataSourceEntry
	{
		public DashboardDataSourceEntry(bool enabled, string description)
		{
			Enabled = enabled;
			Description = description;
		}

		public bool Enabled { get; set; }

		public string Description { get; }
	}
}
