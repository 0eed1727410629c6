/*
 * Requests publishing one scenario of an experiment run under a name and description, and derives
 * a compact publish id from that name.
 */
using System.Linq;

namespace BrideLin.Commands
{
    [PublicAPI]
    public class PublishScenarioPlanResults : ICommand
    {
        public int ExperimentRunId { get; set; }
        public string ScenarioName { get; set; }
        public string PublishName { get; set; }
        public string PublishDescription { get; set; }
        /// <summary>
        /// Uses the same filter as PublishPlanResultsOptions.PublishId: "Run #2 (final)" becomes
        /// "Run2final", so names that differ only in spaces or punctuation give one id.
        /// </summary>
        public string PublishId => new string(PublishName.Where(c => char.IsLetterOrDigit(c)).ToArray());
        public string CommandDescription => "Published scenario plan results";
        public PermissionEnum RequiredPermission => PermissionEnum.PublishScenarioPlanResults;
    }
}
