/*
 * Carries the inputs for starting an experiment run on a model, optionally seeded from an existing
 * run, scenario or published plan named by the Source fields.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class CreateExperimentRun : ICommand
    {
        public int ModelId { get; set; }

        public string InitialScenarioName { get; set; }

        /// <summary>
        /// Null when no source run id is given; the source name strings carry no attributes and may
        /// also be null.
        /// </summary>
        public int? SourceExperimentRunId { get; set; }

        public string SourceExperimentRunScenarioName { get; set; }

        public string SourcePublishedPlanName { get; set; }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.CreateExperimentRun;
            }
        }

        public string CommandDescription
        {
            get
            {
                return "Create Experiment";
            }
        }
    }

}
