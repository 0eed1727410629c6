/*
 * Carries the fields for a new response on an experiment: a filtered name, an expression, display
 * and unit settings, an objective, a primary flag and optional bounds.
 */
using System.ComponentModel.DataAnnotations;
using GalteZa;
using Dorvetec.DorvetecEnums;

namespace BrideLin.Commands
{
    public class CreateResponse : ICommand
    {
        /// <summary>
        /// Required rejects null or blank names, and the pattern forbids &lt; &gt; % ' [ ] !, so
        /// "Throughput" passes but "Throughput%" fails.
        /// </summary>
        [Display(Name = "Response Name")]
        [Required(ErrorMessage = "Name is required")]
        [RegularExpression(@"^[^<>%'\[\]!]+$")]
        public string Name { get; set; }

        public string Expression { get; set; }

        public int ExperimentId { get; set; }

        public string DisplayName { get; set; }

        public UnitType UnitType { get; set; }

        /// <summary>
        /// Held as a raw int beside the UnitType enum rather than as an enum of its own.
        /// </summary>
        public int DisplayUnitSubType { get; set; }

        public ResponseObjective ObjectiveType { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// False unless sent.
        /// </summary>
        public bool IsPrimaryResponse { get; set; }

        /// <summary>
        /// Each bound is nullable, so either side can be left unset on its own.
        /// </summary>
        public double? LowerBound { get; set; }
        public double? UpperBound { get; set; }

        public string CommandDescription
        {
            get
            {
                return "Created response";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.CreateResponse;
            }
        }
    }
}
