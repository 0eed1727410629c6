namespace Dorvetec.DorvetecEnums
{
	/// <summary>
	/// Which networks a facility view shows: all of them, only the selected ones, or none (then a
	/// change to one network refreshes only that network's links).
	/// </summary>
	public enum ViewNetworksMode : int
	{
		AllNetworks = 0,
		SelectedNetworks = 1,
		None = 2,
	}
}
