namespace Dorvetec.DorvetecEnums
{
	/// <summary>
	/// The kind of object an object reference property accepts, and the kinds an object
	/// definition can stand for. None (the default) sets no restriction.
	/// </summary>
	public enum ValidObjectType : int
	{
		None = 0,
		Fixed = 1,
		Link = 2,
		Node = 3,
		Agent = 4,
		Entity = 5,
		Transporter = 6,
		Any = 7,
		AgentType = 8,
		ObjectBase = 9,
		RouteEntity = 10,
	}
}
