namespace App.Facility
{
	/// <summary>
	/// How FacilityModel.RemoveLink removes a link. Default removes the link and keeps the linked
	/// elements in the removal record, so a restore can reconnect them. KeepNodes removes the link
	/// alone, its end nodes staying in place (a node merge moves the surviving link onto them).
	/// </summary>
	internal enum LinkRemovalMode
	{
		Default = 0,
		KeepNodes = 1,
	}
}
