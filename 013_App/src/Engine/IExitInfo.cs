/*
 * Facts about one exit; ExitsIntoSource holds further IExitInfo values, so exits link into a
 * graph.
 */
using System.Collections.Generic;

namespace Engine
{
	interface IExitInfo
	{
		bool IsAlternateExit { get; }
		bool HasSource { get; }
		int SourceIncomingCount { get; }
		bool SourceIsBegin { get; }
		bool LoopsToSource { get; }
		IList<IExitInfo> ExitsIntoSource { get; }
		object ActualObject { get; }
	}
}
