/*
 * Carries one message string as event data.
 */
namespace Engine
{
	using System;

	internal class StringEventArgs : EventArgs
	{
		public string Message;

		public StringEventArgs( string message )
		{
			Message = message;
		}
	}
}
