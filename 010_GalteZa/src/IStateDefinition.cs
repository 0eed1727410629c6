/*
 * State definition with a description, a display name and a flag for resetting when statistics are
 * cleared.
 */
namespace GalteZa
{
	public interface IStateDefinition
	{
		string Name { get; }
		string Description { get; set; }
		string DisplayName { get; set; }
		bool AutoResetWhenStatisticsCleared { get; set; }
	}
}
