/*
 * Carries the fields for a new experiment: a filtered name, a default replication count and the
 * model it belongs to.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class CreateExperiment : ICommand
    {
        /// <summary>
        /// Required rejects null or blank names, and the pattern then demands one or more
        /// characters with none of &lt; &gt; % ' [ ] !; "Run A" passes, "Run!" fails.
        /// </summary>
        [Display(Name = "Experiment Name")]
        [Required(ErrorMessage = "Name is required")]
        [RegularExpression(@"^[^<>%'\[\]!]+$")]
        public string Name { get; set; }

        /// <summary>
        /// An unset int is 0, which Range(1, ...) rejects, so callers must send at least 1.
        /// </summary>
        [Display(Name = "Default #Replications")]
        [Range(1, int.MaxValue, ErrorMessage = "Default Replications must be greater than zero.")]
        public int DefaultReplicationsRequired { get; set; }

        [Display(Name = "Model")]
        [Required(ErrorMessage = "Select a Model")]
        public int ModelId { get; set; }

        public string CommandDescription 
        {
            get
            {
                return "Created Experiment.";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.CreateExperiment;
            }
        }
    }
}
