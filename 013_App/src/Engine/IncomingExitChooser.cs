using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Picks, among the exits that lead into a step, the one a step inserted before it takes over:
	/// the main line from the process's begin step rather than an alternate exit or a loop back.
	/// </summary>
	internal static class IncomingExitChooser
	{
		/// <summary>
		/// The first primary exit, not looping to its own source, whose sources lead back to the
		/// begin step; else the first primary exit that does not loop; else the first exit. Null
		/// when there are none.
		/// </summary>
		public static IExitInfo Choose(IList<IExitInfo> exits)
		{
			if (exits.Count == 0)
				return null;
			foreach (IExitInfo exit in exits)
			{
				if (!exit.IsAlternateExit && !exit.LoopsToSource && ReachesBegin(exit, new HashSet<object>()))
					return exit;
			}
			foreach (IExitInfo exit in exits)
			{
				if (!exit.IsAlternateExit && !exit.LoopsToSource)
					return exit;
			}
			return exits[0];
		}

		// The exits into a source can lead back round to where the walk started, so each exit is
		// walked once.
		private static bool ReachesBegin(IExitInfo exit, HashSet<object> visited)
		{
			if (!exit.HasSource)
				return false;
			if (exit.SourceIsBegin)
				return true;
			if (!visited.Add(exit.ActualObject))
				return false;
			foreach (IExitInfo incoming in exit.ExitsIntoSource)
			{
				if (!incoming.LoopsToSource && ReachesBegin(incoming, visited))
					return true;
			}
			return false;
		}
	}
}
