using System;
using System.Collections.Generic;
using App.Facility;

namespace AddInContexts;

/// <summary>
/// Creates and cleans up a directory to be shared by export scripts
/// </summary>
internal class ExportFolderScope : IDisposable
{
    #region Properties and associated backing fields

    /// <summary>
    /// The output directories created for export scripts
    /// </summary>
    private readonly List<ExportFolder> folders;

    /// <summary>
    /// The model for the export scripts
    /// </summary>
    private readonly FacilityModel model;

    #endregion Properties and associated backing fields

    #region Public methods

    /// <summary>
    /// Constructor for the given model
    /// </summary>
    /// <param name="model">Model to use</param>
    public ExportFolderScope(FacilityModel model) { folders = new List<ExportFolder>(); this.model = model; }

    /// <summary>
    /// Creates a new folder under the model's export location and records it, so that disposing the
    /// scope disposes it too. Returns the folder's path for the script to use.
    /// </summary>
    internal string CreateExportFolder() { var folder = new ExportFolder(model.GetProjectFolder(), "Exports"); folders.Add(folder); return folder.GetPath(); }

    /// <summary>
    /// Disposes every export folder created so far
    /// </summary>
    public void Dispose() { foreach (var folder in folders) { folder.Dispose(); } }

    #endregion Public methods
}
