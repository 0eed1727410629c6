/*
 * Holds three small types: an editable folder description, a struct of six int slot constants from
 * 0 to 5 declared out of numeric order, and a two-value modeling mode.
 */
namespace AgentStatistics
{
	interface IFolderInfo
	{
		string Name { get; set; }
		string Description { get; set; }
		bool InitiallyExpanded { get; set; }
	}

	struct BreakpointSlots
	{
		public const int Slot3 = 3;
		public const int Slot4 = 4;
		public const int Slot5 = 5;
		public const int Slot0 = 0;
		public const int Slot1 = 1;
		public const int Slot2 = 2;
	}

	enum ModelingMode
	{
		Standard = 0,
		Advanced = 1
	}
}
