/*
 * Options for publishing several experiments' results under one model name, each entry naming an
 * experiment and giving its published name and description.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrideLin.Commands
{
    public class PublishExperimentResultsOptions
    {
        public string ModelName { get; set; }
        public PublishExperimentResults[] ExperimentsToPublish { get; set; }
    }

    /// <summary>
    /// PublishId is recomputed on every read, so "Q3 Plan-A" gives "Q3PlanA".
    /// </summary>
    public class PublishExperimentResults
    {
        // Alphanumeric user-presentable part of the ID.
        public string PublishId => new string(PublishName.Where(c => char.IsLetterOrDigit(c)).ToArray());
        public string ExperimentName { get; set; }
        public string PublishName { get; set; }
        public string PublishDescription { get; set; }

    }
}
