/*
 * Hands out an import folder per scenario, so scenarios whose always-run import scripts yield
 * equal parameter values share one folder. It keeps two maps: one keyed by the list of parameter
 * dictionaries, compared with ParameterValuesComparer, and one keyed by scenario so later lookups
 * skip recomputing. The constructor maps the parameter values taken with no object instance to a
 * null folder. Any scenario whose values equal those maps to the model's import directory instead
 * of a new folder. Dispose releases the folders it created.
 */
namespace AddInContexts
{
 using System;
 using System.Collections.Generic;
 using System.Linq;

 using GalteZa;
 using App.Experimentation;
 using App.Facility;
 using App.Model;
 using AddInRegistry;

    class ImportFolderCache : IDisposable
    {
        /// <summary>
        /// Key holds one dictionary per Always import script, in collection order. A null value
        /// stands for the model's import directory.
        /// </summary>
        private readonly Dictionary<List<Dictionary<string, string>>, ExportFolder> foldersByParameters;
        private readonly Dictionary<IScenario, ExportFolder> foldersByScenario = new Dictionary<IScenario, ExportFolder>();

        public ImportFolderCache(FacilityModel model)
        {
            ParameterValuesComparer comparer = new ParameterValuesComparer();
            this.foldersByParameters = new Dictionary<List<Dictionary<string, string>>, ExportFolder>(comparer);
            List<Dictionary<string, string>> defaultParameters = model.GetImportScripts()
                .Where<ImportScriptItem>(script => script.GetRunFrequency() == Dorvetec.DorvetecEnums.RunFrequency.Always)
                .Select(script => script.GetParameterValuesFrom((ObjectInstance)null))
                .ToList();
            // Seeds the default parameter list so matching scenarios never cause a new folder.
            this.foldersByParameters[defaultParameters] = null;
        }

        /// <summary>
        /// isNew is true only when no cached entry matched and CreateFolder made a fresh folder.
        /// </summary>
        public string GetFolderPath(IScenario scenario, out bool isNew)
        {
            string path;
            isNew = !this.TryGetCachedPath(scenario, out path);
            return path ?? this.CreateFolder(scenario);
        }

        private bool TryGetCachedPath(IScenario scenario, out string path)
        {
            // Throws InvalidCastException if the scenario's experiment is not an Experiment2.
            Experiment2 experiment = (Experiment2)scenario.Experiment;
            ExportFolder folder;
            if (this.foldersByScenario.TryGetValue(scenario, out folder))
            {
                path = folder?.GetPath() ?? experiment.ModelDocument().GetFacilityModel().GetImportDirectory();
                return true;
            }
            List<Dictionary<string, string>> parameters = experiment.ModelDocument().GetFacilityModel().GetImportScripts()
                .Where<ImportScriptItem>(script => script.GetRunFrequency() == Dorvetec.DorvetecEnums.RunFrequency.Always)
                .Select(script => script.GetParameterValuesFrom((ObjectInstance)scenario))
                .ToList();
            // For example, scenarios A and B both yield {x=1}. A creates the folder, then B hits
            // here, shares it and is recorded under its own key.
            if (this.foldersByParameters.TryGetValue(parameters, out folder))
            {
                this.foldersByScenario[scenario] = folder;
                path = folder?.GetPath() ?? experiment.ModelDocument().GetFacilityModel().GetImportDirectory();
                return true;
            }
            path = null;
            return false;
        }

        private string CreateFolder(IScenario scenario)
        {
            Experiment2 experiment = (Experiment2)scenario.Experiment;
            // A new ExportFolder named "Imports" under the project folder.
            ExportFolder folder = new ExportFolder(experiment.ModelDocument().GetFacilityModel().GetProjectFolder(), "Imports");
            List<Dictionary<string, string>> parameters = experiment.ModelDocument().GetFacilityModel().GetImportScripts()
                .Where<ImportScriptItem>(script => script.GetRunFrequency() == Dorvetec.DorvetecEnums.RunFrequency.Always)
                .Select(script => script.GetParameterValuesFrom((ObjectInstance)scenario))
                .ToList();
            // Registered in both maps, so later scenarios with equal values reuse it.
            this.foldersByParameters[parameters] = folder;
            this.foldersByScenario[scenario] = folder;
            return folder.GetPath();
        }

        public void Dispose()
        {
            // Every folder from CreateFolder is also stored here, so this map reaches all of them.
            // Null default entries are skipped by the null check.
            foreach (ExportFolder folder in this.foldersByScenario.Values)
            {
                folder?.Dispose();
            }
        }
    }
}
