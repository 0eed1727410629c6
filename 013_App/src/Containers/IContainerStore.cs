using System;
using System.IO;

using Parsing;

namespace Containers
{
	/// <summary>
	/// Dispose the store when finished with it.
	/// </summary>
	interface IContainerStore : IDisposable
	{
		IArchive StreamStore { get; }	
		Stream OpenMainStream();
	}

	/// <summary>
	/// Minimal factory for IContainerStore
	/// </summary>
	interface IContainerFactory
	{
		IContainerStore OpenContainerForRead(Stream stream);
		/// <summary>
		/// Only opening for write takes a signing mode; read and query take just the stream.
		/// </summary>
		IContainerStore OpenContainerForWrite(Stream stream, ContainerSigningMode aggregateSignature);
		IContainerStore OpenContainerForQuery(Stream stream);

		/// <summary>
		/// Returns false on failure; complaint is an out parameter, so it is always assigned.
		/// </summary>
		bool VerifyContainer(Stream stream, out string complaint);

		bool SigningPreferred { get; }
	}

	/// <summary>
	/// Dispatcher for containers based on file name.
	/// </summary>
	interface IContainerFactoryResolver
	{
		/// <summary>
		/// Selects the factory from the file name alone.
		/// </summary>
		IContainerFactory GetFactoryForFileName(string fileName);
	}
}
