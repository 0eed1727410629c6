/*
 * Declares asynchronous command and query executors, each with an overload that takes a
 * CancellationToken. It also declares command description and selection interfaces and a set of
 * file attribute flags.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrideLin;

namespace Querying
{
	internal interface ICommandExecutor
	{
		Task<ICommandResult> ExecuteAsync<T>(T command) where T : ICommand;
		Task<ICommandResult> ExecuteAsync<T>(T command, CancellationToken cancellationToken) where T : ICommand;
	}

	/// <summary>
	/// Each value other than None is its own bit, so Hidden | ReadOnly is 3, and a single flag is
	/// tested with a mask.
	/// </summary>
	[Flags]
	internal enum FileAttributeFlags
	{
		None = 0,
		Hidden = 1,
		ReadOnly = 2,
		System = 4,
		Archived = 8,
	}

	internal interface ICommandInfo
	{
		string Name { get; }
		string DisplayName { get; }
		string Category { get; }
		string Path { get; }
	}

	internal interface IQueryExecutor2
	{
		Task<QueryResult2<TData>> ExecuteAsync<TData>(IQuery<TData> query);
		Task<QueryResult2<TData>> ExecuteAsync<TData>(IQuery<TData> query, CancellationToken cancellationToken);
	}

	internal interface ISelectionSource
	{
		ICommandInfo[] PossibleSelections { get; }
		ICommandInfo ActiveSelection { get; }
	}
}
