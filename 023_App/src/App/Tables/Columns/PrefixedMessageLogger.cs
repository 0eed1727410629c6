/*
 * Writes log messages to Trace, with the prefix and optionally local time to the millisecond.
 * MessageLogged is raised first, with the bare message and the prefix.
 */
using System;
using System.Diagnostics;
using App.OwnerGantt;

namespace App.Tables.Columns
{
	internal class PrefixedMessageLogger : Logger
	{
		private bool includeTimestamp;

		private readonly string prefix;

		public EventHandler<LogMessageEventArgs> MessageLogged;

		public PrefixedMessageLogger(string prefix = null, bool timestamp = false)
		{
			this.includeTimestamp = timestamp;
			this.prefix = prefix;
		}

		public string Prefix()
		{
			return this.prefix;
		}

		public override void LogMessage(string message)
		{
			this.MessageLogged?.Invoke(this, new LogMessageEventArgs(message, this.Prefix()));
			if (this.Prefix() != null)
			{
				message = this.Prefix() + message;
			}
			if (this.includeTimestamp)
			{
				// The time goes in front of the prefix, as "[14:03:07.250] prefix message".
				message = $"[{DateTime.Now:HH:mm:ss.fff}] {message}";
			}
			Trace.WriteLine(message);
		}
	}
}
