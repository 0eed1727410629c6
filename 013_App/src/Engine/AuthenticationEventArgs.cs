using System;

namespace Engine
{
	/// <summary>
	/// A licensing notice: a short message with its caption, whether it is shown silently (a
	/// sticky passive notice) and whether it warns that a license is required.
	/// </summary>
	public class AuthenticationEventArgs : EventArgs
	{
		private readonly string message;
		private readonly string caption;
		private readonly bool silent;
		private readonly bool warning;

		public AuthenticationEventArgs(string message, string caption, bool silent, bool warning)
		{
			this.message = message;
			this.caption = caption;
			this.silent = silent;
			this.warning = warning;
		}

		public string GetShortMessage() => message;

		public string GetCaption() => caption;

		public bool IsSilent() => silent;

		public bool IsWarning() => warning;
	}
}
