/*
 * Adapts a work dispatcher base to a remote API. The two constructor delegates supply each work
 * item's core usage and perform the actual dispatch, while queries and commands travel through
 * stream and command clients built from the shared ApiClient. The listener URI, server URI and
 * listener name are mutable settings kept on the instance, and they must be set before any call
 * can reach the server. Each call checks them first and otherwise returns an empty query result or
 * a failed command result. Dispatch hands DoCommand to the dispatch delegate, so dispatched work
 * issues its commands through this same configured channel.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BrideLin;
using BrideLin.DTO;
using RequestStatus = BrideLin.Enum.RequestStatus;

namespace App.Adapters;

internal class ComputeWorkListener(
    string name,
    Querying.ApiClient apiClient,
    TimeSpan pollInterval,
    int capacity,
    Func<AssignedComputeWorkDTO, App.Reports.ComputeWorkOutcome> getWorkCoreUsage,
    Func<AssignedComputeWorkDTO, CancellationToken, Func<ICommand, Task<ICommandResult>>, Task> dispatchAssignedWork)
    : App.Reports.WorkDispatcherBase(name, pollInterval, capacity)
{
    private readonly Func<AssignedComputeWorkDTO, App.Reports.ComputeWorkOutcome> workCoreUsage = getWorkCoreUsage;
    private readonly Func<AssignedComputeWorkDTO, CancellationToken, Func<ICommand, Task<ICommandResult>>, Task> assignedWorkDispatcher = dispatchAssignedWork;
    private readonly Querying.ApiClient client = apiClient;
    /// <summary>
    /// Queries need listenerUri and listenerName, and commands need serverUri and listenerName; all
    /// three start as null until their setters are called.
    /// </summary>
    private Uri? listenerUri;
    private Uri? serverUri;
    private string? listenerName;

    private Querying.ApiClient Client => client;

    public Uri? GetListenerUri()
    {
        return listenerUri;
    }

    public void SetListenerUri(Uri? value)
    {
        listenerUri = value;
    }

    public Uri? GetServerUri()
    {
        return serverUri;
    }

    public void SetServerUri(Uri? value)
    {
        serverUri = value;
    }

    public string? GetListenerName()
    {
        return listenerName;
    }

    public void SetListenerName(string? value)
    {
        listenerName = value;
    }

    protected override async Task<QueryResult<TResult>> DoQuery<TResult>(IQuery<TResult> query)
    {
        if (GetListenerUri() == null || GetListenerName() == null)
        {
            // When unconfigured, the query returns a result with null items, count and status
            // instead of throwing.
            return new QueryResult<TResult>((TResult[]?)null, (int?)null, (RequestStatus?)null);
        }

        // A new stream client is created and disposed for every query, so changed settings take
        // effect on the next call.
        using var queryClient = Client.CreateStreamClient(GetListenerUri()!, GetListenerName()!, null);
        // Only the items are carried over; count and status are left null.
        return new QueryResult<TResult>((await queryClient.ExecuteAsync(query)).Items, (int?)null, (RequestStatus?)null);
    }

    protected override async Task<ICommandResult> DoCommand<T0>(T0 command)
    {
        if (GetServerUri() == null || GetListenerName() == null)
        {
            return new FailedCommandResult("Work listener is not configured correctly");
        }

        using var commandClient = Client.CreateCommandClient(GetServerUri()!, GetListenerName()!, null, null);
        // The command runs with CancellationToken.None, so the dispatch token passed to
        // DispatchAssignedWork does not cancel it.
        return await commandClient.ExecuteAsync(command, System.Threading.CancellationToken.None);
    }

    protected override App.Reports.ComputeWorkOutcome GetWorkCoreUsage(AssignedComputeWorkDTO work)
    {
        return workCoreUsage(work);
    }

    protected override Task DispatchAssignedWork(AssignedComputeWorkDTO work, System.Threading.CancellationToken cancellationToken)
    {
        return assignedWorkDispatcher(work, cancellationToken, DoCommand);
    }
}
