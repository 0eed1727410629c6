using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AddInLoader;
using AgentStatistics;
using App.Diagnostics;
using App.Expressions3;
using Resources;
using FenleVio;

namespace AddInRegistry;

// Concrete implementations for the abstract base class

internal class ExternalReplicationRunner : ExternalReplicationRunnerNode
{
    private readonly ModelContext _context;
    private readonly ConcurrentDictionary<string, CancellationTokenSource> _cancellationTokenSources;
    private readonly IArchiveFactory _archiveFactory;
    private readonly TaskCache<Task<ReplicationResult>> _runnerCache;
    private readonly TextWriter _diagnosticsOut;
    private readonly Action<string, IStatisticsArchive, IRowFilter, ResultsBody> _postResults;
    private readonly int _numThreads;
    private readonly IExternalReplicationRunnerNodeClient _callback;

    public ExternalReplicationRunner(ModelContext context, IExternalReplicationRunnerNodeClient callback, IArchiveFactory archiveFactory, int numThreads,
        TextWriter diagnosticsOut, Action<string, IStatisticsArchive, IRowFilter, ResultsBody> postResults)
    {
        _context = context;
        _callback = callback;
        _archiveFactory = archiveFactory;
        _diagnosticsOut = diagnosticsOut;
        _postResults = postResults;
        // A positive numThreads overrides the default but is capped at the machine's processor
        // count.
        _numThreads = this.GetProcessorCount();
        if (numThreads > 0)
        {
            _numThreads = Math.Min(Environment.ProcessorCount, numThreads);
        }

        _cancellationTokenSources = new ConcurrentDictionary<string, CancellationTokenSource>();
        _runnerCache = new TaskCache<Task<ReplicationResult>>();
    }

    protected override TaskCache<Task<ReplicationResult>> RunnerCache => _runnerCache;

    protected override ConcurrentDictionary<string, CancellationTokenSource> CancellationTokenSources =>
        _cancellationTokenSources;

    protected override ModelContext ApplicationContext => _context;

    protected override int NumberOfThreads => _numThreads;

    protected override IExternalReplicationRunnerNodeClient GetCallback()
    {
        return _callback;
    }

    /// <summary>
    /// Runs the action inline on the calling thread and always reports success.
    /// </summary>
    protected override bool TryMakeCallback(Action action)
    {
        action();
        return true;
    }

    /// <summary>
    /// The request's file name is taken as a local path; no download or cache lookup happens.
    /// </summary>
    protected override Task<string> WaitForModelToBeAvailable(RunReplicationRequest request,
        IExternalReplicationRunnerNodeClient callback)
    {
        // This method presumes that the callback is handling artifact caching on Hosted nodes so there's no need to check a cache.
        
        // The filename should be the path to the file on this machine
        return Task.FromResult(request.FileName);
    }

    protected override Task WaitForSupportFilesToBeAvailable(RunReplicationRequest request,
        IExternalReplicationRunnerNodeClient callback)
    {
        // This method presumes that the callback is handling support file caching on Hosted nodes so there's no need to check
        // a cache or actually check to see if they need to be downloaded.
        return Task.CompletedTask;
    }

    protected override Stream GetModelStream(string modelFileName)
    {
        // The wide sharing flags let other processes keep writing or deleting the model file while
        // it is open for reading.
        return new FileStream(modelFileName, FileMode.Open, FileAccess.Read,
            FileShare.Read | FileShare.Write | FileShare.Delete, 512, FileOptions.None);
    }

    protected override Task<TableDataInfo> WaitForTableDataToBeAvailable(RunReplicationRequest request,
        RunReplicationRequestTableData td, IExternalReplicationRunnerNodeClient callback)
    {
        // This method presumes that the callback is handling table caching on Hosted nodes so there's no need to check
        // a cache or actually check to see if the tables need to be downloaded.
        return Task.FromResult(new TableDataInfo { dataFileName = td.DataFileName, tableData = td });
    }

    protected override Stream GetTableDataStream(string fileName, ExperimentRunner ignored)
    {
        return new FileStream(fileName, FileMode.Open, FileAccess.Read,
            FileShare.Read | FileShare.Write | FileShare.Delete, 512, FileOptions.None);
    }

    protected override IArchiveFactory GetArchiveFactory()
    {
        return _archiveFactory;
    }

    /// <summary>
    /// A new GUID names each result file, so concurrent posts never share a file.
    /// </summary>
    protected override ReplicationResultIds PostResults(IStatisticsArchive archive, IRowFilter request, ResultsBody response)
    {
        // Since the external node implementation spools results locally as a callback response, we can just 
        // write the entire thing to a file here without any special locking
        string responseFile = Guid.NewGuid().ToString();
        _postResults(responseFile, archive, request, response);
        return new ReplicationResultIds { statisticsId = responseFile, statisticsRepositoryAddress = null };
    }

    protected override void TraceInfo(string message)
    {
        _diagnosticsOut?.WriteLine(message);
    }

    protected override Version RunnerVersion => this.GetType().Assembly.GetName().Version;

    /// <summary>
    /// The task cache is disposed before the base class tears down the rest.
    /// </summary>
    public override void Dispose()
    {
        _runnerCache?.Dispose();

        base.Dispose();
    }
}
