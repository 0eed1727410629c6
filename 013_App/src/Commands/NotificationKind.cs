namespace Commands
{
	/// <summary>
	/// Icon kind for passive notifications. Option0 is the default there.
	/// </summary>
	internal enum NotificationKind : int
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
		Option4 = 4,
		Normal = Option0,
		Information = Option1,
		Warning = Option3,
		// The status item colour kinds, in the same order (the ribbon status binding colours
		// them black, blue, gray, green and red).
		Hot = Option1,
		Pressed = Option2,
		Disabled = Option3,
		Selected = Option4,
	}
}
