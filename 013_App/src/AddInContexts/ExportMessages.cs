using System.Diagnostics;
using GalteZa;
using GalteZa.Extensions;

namespace AddInContexts
{
	/// <summary>
	/// The texts written to the output window while data exporters and export scripts run (Export),
	/// and the trace lines written while import scripts run (ImportTrace).
	/// </summary>
	internal static class ExportMessages
	{
		public static readonly ExportTexts Export = new ExportTexts();

		public static readonly ImportScriptTrace ImportTrace = new ImportScriptTrace();

		internal sealed class ExportTexts
		{
			/// <summary>"Exporting ..." before a data exporter runs.</summary>
			public string Exporting(GridDataExportType exportType, string sourceName, string exporterName, string configurationName, IGridDataOpenExportReplicationContext replicationContext)
			{
				return $"Exporting {exportType} '{sourceName}' with '{exporterName}' ({configurationName}){Replication(replicationContext)}";
			}

			/// <summary>The failure of a data exporter, with its message.</summary>
			public string ExportFailed(GridDataExportType exportType, string sourceName, string exporterName, string configurationName, IGridDataOpenExportReplicationContext replicationContext, string error)
			{
				return $"Export of {exportType} '{sourceName}' with '{exporterName}' ({configurationName}){Replication(replicationContext)} failed: {error}";
			}

			/// <summary>"Exported ..." once a data exporter has finished.</summary>
			public string Exported(GridDataExportType exportType, string sourceName, string exporterName, string configurationName, IGridDataOpenExportReplicationContext replicationContext)
			{
				return $"Exported {exportType} '{sourceName}' with '{exporterName}' ({configurationName}){Replication(replicationContext)}";
			}

			/// <summary>"Running export script ..." before an export script runs.</summary>
			public string RunningExportScript(IExportScript script, string scenarioName, int? replicationNumber)
			{
				return $"Running export script '{script.Name}'{Replication(scenarioName, replicationNumber)}";
			}

			/// <summary>The failure of an export script, with its message.</summary>
			public string ExportScriptFailed(IExportScript script, string scenarioName, int? replicationNumber, string error)
			{
				return $"Export script '{script.Name}'{Replication(scenarioName, replicationNumber)} failed: {error}";
			}

			/// <summary>"Export script ... completed" once an export script has finished.</summary>
			public string ExportScriptCompleted(IExportScript script, string scenarioName, int? replicationNumber)
			{
				return $"Export script '{script.Name}'{Replication(scenarioName, replicationNumber)} completed";
			}

			private static string Replication(IGridDataOpenExportReplicationContext replicationContext)
			{
				if (replicationContext == null)
					return string.Empty;
				return $" for experiment '{replicationContext.ExperimentName}', scenario '{replicationContext.ScenarioName}', replication {replicationContext.ReplicationNumber}";
			}

			private static string Replication(string scenarioName, int? replicationNumber)
			{
				if (string.IsNullOrEmpty(scenarioName))
					return string.Empty;
				return replicationNumber.HasValue ? $" for scenario '{scenarioName}', replication {replicationNumber.Value}" : $" for scenario '{scenarioName}'";
			}
		}

		internal sealed class ImportScriptTrace
		{
			/// <summary>Writes a failure of the model's import scripts to the trace log.</summary>
			public void ImportScriptsFailed(IModel model, string message)
			{
				Trace.WriteLine($"Import scripts of '{model?.Name}' failed: {message}");
			}

			/// <summary>Writes the start of an import script to the trace log.</summary>
			public void ImportScriptStarting(IImportScript script, string tableName, IPropertyObject instance)
			{
				Trace.WriteLine($"Running import script '{script.Name}' for table '{tableName}'{Instance(instance)}");
			}

			/// <summary>Writes the end of an import script to the trace log.</summary>
			public void ImportScriptCompleted(IImportScript script, string tableName, IPropertyObject instance)
			{
				Trace.WriteLine($"Import script '{script.Name}' for table '{tableName}'{Instance(instance)} completed");
			}

			private static string Instance(IPropertyObject instance)
			{
				return instance == null ? string.Empty : $" of '{instance.ObjectName}'";
			}
		}
	}
}
