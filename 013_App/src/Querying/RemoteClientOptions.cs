/*
 * Optional settings passed to ArchiveHelpers when a command is serialized: a file handler and a
 * strictness flag.
 */
using System;
using System.IO;

namespace Querying
{
    internal class RemoteClientOptions
	{
		Action<string, Stream> _fileHandler;
		bool? _strict;

		public Action<string, Stream> FileHandler { get { return _fileHandler; } set { _fileHandler = value; } }

		public bool? Strict { get { return _strict; } set { _strict = value; } }
	}
}
