/*
 * Five int values; Normal, Information and Warning are aliases for Option0, Option1 and Option3.
 */
namespace Commands
{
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
	}
}
