using System;
using AgentStatistics;

namespace AddInContexts
{
	/// <summary>
	/// The logging options of a model's scripts: whether its scripts may run, and whether their
	/// debug-level messages are written (messages above debug level always are). The application
	/// keeps a factory for them in the model context; a context without one gives none.
	/// </summary>
	internal sealed class LogOptions
	{
		private readonly bool scriptsRunnable;
		private readonly bool debugMessages;

		public LogOptions(bool scriptsRunnable, bool debugMessages)
		{
			this.scriptsRunnable = scriptsRunnable;
			this.debugMessages = debugMessages;
		}

		/// <summary>Whether the model's scripts may run.</summary>
		public bool AreScriptsRunnable() => scriptsRunnable;

		/// <summary>Whether debug-level messages are written.</summary>
		public bool AreDebugMessagesWritten() => debugMessages;

		/// <summary>The options the context's factory gives now, or null when the context has no factory.</summary>
		public static LogOptions FromContext(ModelContext context) => context.A<Func<LogOptions>>(ModelContext.ModelKeys.dqB)?.Invoke();
	}

	/// <summary>
	/// The log a model's scripts write to: the application's log, which the application keeps in
	/// the model context beside the factory of the scripts' log options.
	/// </summary>
	internal static class LogFactory
	{
		/// <summary>The log kept in the context, or null when the context has none.</summary>
		public static global::Resources.ILogSink GetLogSink(ModelContext context) => context.A<global::Resources.ILogSink>(ModelContext.ModelKeys.LogSink);
	}
}
