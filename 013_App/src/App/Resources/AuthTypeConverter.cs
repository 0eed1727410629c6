/*
 * Maps a process state to a notification kind: Invalid gives Option4, anything else Option1;
 * IsDisabled always returns false.
 */
using Commands;

using Engine;

namespace App.Resources
{
	internal static class AuthTypeConverter
	{
		public static NotificationKind ToAuthenticationKind(ProcessState state)
		{
			if (state == ProcessState.Invalid)
				return NotificationKind.Option4;
			return NotificationKind.Option1;
		}

		public static bool IsDisabled()
		{
			return false;
		}
	}
}
