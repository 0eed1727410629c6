using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AgentPopulations;
using Commands;
using App.ResourceLogs;
using Resources;
using IResourceFile = Publishing.IResourceFile;

namespace App.ResourceLocations;

/// <summary>
/// Combines one ResourceLocation per existing install folder; folders missing at construction time
/// are logged and never loaded later.
/// </summary>
internal class CompositeResourceLoader : IResourceLoader, IDisposable
{
    public CompositeResourceLoader(IEnumerable<string> installPaths, string filterName, SynchronizationContext sync, bool groupByVersion,
        ILogSink log = null, bool configureProperties = true)
    {
        foreach (var installPath in installPaths)
        {
            if (!Directory.Exists(installPath)) log?.LogMessage($"Path {installPath} fails Directory.Exists()");
        }

        // installPaths is enumerated twice, once for logging and once here, so it must yield the
        // same sequence both times.
        _loaders = installPaths.Where(installPath => Directory.Exists(installPath))
            .Select(installPath =>
                new ResourceLocation(installPath, filterName, sync, groupByVersion, log, configureProperties)).ToArray();
    }

    public void LoadAll(CancellationToken ct)
    {
        if (ct.IsCancellationRequested) return;
        // Loaders run one after another in install-path order; cancellation stops before the next
        // loader starts but does not interrupt the one already running.
        foreach (var loader in _loaders)
        {
            if (ct.IsCancellationRequested) break;
            loader.LoadResources(ct);
        }
    }

    public IEnumerable<IResourceFile> Resources
    {
        get { return from loader in _loaders from rsrc in loader.Resources select rsrc; }
    }

    /// <summary>
    /// Handlers attach to the loaders present now; with no existing paths, subscribing does
    /// nothing.
    /// </summary>
    public event Action<IResourceFile> ResourceAddedOnThread
    {
        add
        {
            foreach (var loader in _loaders) loader.ResourceAddedOnThread += value;
        }
        remove
        {
            foreach (var loader in _loaders) loader.ResourceAddedOnThread -= value;
        }
    }

    public bool LoadingIsCancelled
    {
        // With no loaders, All returns true, so an empty composite reports loading as cancelled.
        get { return _loaders.All(loader => loader.LoadingIsCancelled); }
    }

    public void Dispose()
    {
        foreach (var loader in _loaders) loader.Dispose();
    }

    private readonly ResourceLocation[] _loaders;
}
