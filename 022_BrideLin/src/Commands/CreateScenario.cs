/*
 * Carries the fields for a new scenario in an experiment: a filtered name, a replication count and
 * a set of control name/value pairs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Dorvetec;
using BrideLin;

namespace BrideLin.Commands
{
    public class CreateScenario : ICommand
    {
        /// <summary>
        /// Required rejects null or blank names, and the pattern forbids &lt; &gt; % ' [ ] !; "Base
        /// case" passes, "[Base]" fails.
        /// </summary>
        [Display(Name = "Scenario Name")]
        [Required(ErrorMessage = "Name is required")]
        [RegularExpression(@"^[^<>%'\[\]!]+$")]
        public string Name { get; set; }

        /// <summary>
        /// An unset int is 0, which Range(1, ...) rejects, so at least 1 must be sent.
        /// </summary>
        [Display(Name = "Replications Required")]
        [Range(1, int.MaxValue, ErrorMessage = "Replications must be greater than zero.")]
        public int ReplicationsRequired { get; set; }

        public int ExperimentId { get; set; }

        /// <summary>
        /// ControlValuePair is declared in EditScenario.cs; both its Name and Value are plain
        /// strings.
        /// </summary>
        public ControlValuePair[] ControlValues { get; set; }

        public string CommandDescription 
        {
            get
            {
                return "Created scenario";
            }
        }
        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.CreateScenario;
            }
        }
    }
}
