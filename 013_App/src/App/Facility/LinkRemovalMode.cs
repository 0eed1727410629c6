namespace App.Facility
{
	/// <summary>
	/// How FacilityModel.RemoveLink removes a link. Default removes the link and keeps the linked
	/// elements in the removal record, so a restore can reconnect them.
	/// </summary>
	internal enum LinkRemovalMode
	{
		Default = 0,
	}
}
