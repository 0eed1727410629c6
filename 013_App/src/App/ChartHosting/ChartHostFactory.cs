/*
 * Supplies scene displays and chart look collections to a render engine, and reports the engine's
 * mesh, texture and material counts as status text. Each look collection is fetched lazily from
 * the engine's host and cached in its own field.
 */
namespace App.ChartHosting
{
    using AgentPopulations;
    using App.ModelHelper;

    /// <summary>
    /// Provides scene displays and chart look collections for the render engine.
    /// </summary>
    class ChartHostFactory : IHostProvider
    {
        RenderEngine engine;

        #region IHostProvider Members

        public ChartHostFactory(RenderEngine host)
        {
            engine = host;
        }

        /// <summary>
        /// Each call creates a new display that receives this factory as its provider.
        /// </summary>
        public IModelScene CreateHost(HostKind device)
        {
            return new SceneDisplay(engine, this, false, device, false);
        }

        ILookCollection barLooks, circleGaugeLooks, linearGaugeLooks, pieLooks, plotLooks;

        /// <summary>
        /// A null result, from a missing host or a missing factory delegate, is not cached, so the
        /// next access tries again; once a collection is non-null, that same collection is returned
        /// on every later access.
        /// </summary>
        public ILookCollection BarLookProvider
        {
            get { return barLooks ?? (barLooks = engine.GetHost()?.CreateBarLookProvider?.Invoke()); }
        }

        public ILookCollection CircleGaugeLookProvider
        {
            get { return circleGaugeLooks ?? (circleGaugeLooks = engine.GetHost()?.CreateCircleGaugeLookProvider?.Invoke()); }
        }

        public ILookCollection LinearGaugeLookProvider
        {
            get { return linearGaugeLooks ?? (linearGaugeLooks = engine.GetHost()?.CreateLinearGaugeLookProvider?.Invoke()); }
        }

        public ILookCollection PieLookProvider
        {
            get { return pieLooks ?? (pieLooks = engine.GetHost()?.CreatePieLookProvider?.Invoke()); }
        }

        public ILookCollection PlotLookProvider
        {
            get { return plotLooks ?? (plotLooks = engine.GetHost()?.CreatePlotLookProvider?.Invoke()); }
        }

        public string LogFilePath { get { return engine.GetOgrePluginsPath(); } }

        public string StatusMessage
        {
            get
            {
                // Empty unless all three managers exist; otherwise each count and size is read
                // through a fresh getter call, giving text such as "Meshes: 3/10 (2048), Textures:
                // ..." for all three managers.
                return (engine.GetMeshCreator() is not null  &&  engine.GetTextureManager() is not null  &&  engine.GetMaterialManager() is not null)
                    ? string.Format("Meshes: {0}/{1} ({2}), Textures: {3}/{4} ({5}), Materials: {6}/{7} ({8})",
                    engine.GetMeshCreator().LoadedCount, engine.GetMeshCreator().TotalCount, engine.GetMeshCreator().MemorySize,
                    engine.GetTextureManager().LoadedCount, engine.GetTextureManager().TotalCount, engine.GetTextureManager().MemorySize,
                    engine.GetMaterialManager().LoadedCount, engine.GetMaterialManager().TotalCount, engine.GetMaterialManager().MemorySize)
                    : string.Empty;
            }
        }

        public string StatusMessageDetail
        {
            get
            {
                // Lists each manager's names comma-separated under its own heading, and uses the
                // same all-three-present condition as StatusMessage.
                return (engine.GetMeshCreator() is not null  &&  engine.GetTextureManager() is not null  &&  engine.GetMaterialManager() is not null)
                    ? string.Format("Meshes:\n{0}\n\nTextures:\n{1}\n\nMaterials:\n{2}\n\n",
                    string.Join(", ", engine.GetMeshCreator().Names),
                    string.Join(", ", engine.GetTextureManager().Names),
                    string.Join(", ", engine.GetMaterialManager().Names))
                    : string.Empty;
            }
        }

        #endregion
    }
}
