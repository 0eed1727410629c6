/*
 * Enumerates resource files, raises an event for each file added on a thread, and reports whether
 * loading was cancelled.
 */
using System;
using System.Collections.Generic;
using Resources;
using IResourceFile = Publishing.IResourceFile;

namespace Commands
{
	internal interface IResourceLoader
	{
		IEnumerable<IResourceFile> Resources { get; }
		event Action<IResourceFile> ResourceAddedOnThread;
		bool LoadingIsCancelled { get; }
	}
}
