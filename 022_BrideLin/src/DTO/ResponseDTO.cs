/*
 * Defines one experiment response: the expression it evaluates, how it is named and displayed with
 * its unit, the objective to pursue, whether it is the primary response, and optional lower and
 * upper bounds.
 */
using System.ComponentModel.DataAnnotations;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace BrideLin.DTO
{
    public class ResponseDTO
    {
        public int Id { get; set; }

        [Required]
        [Display(Name = "Response Name")]
        public string Name { get; set; }

        public int ExperimentId { get; set; }

        public string Expression { get; set; }

        public string DisplayName { get; set; }

        public UnitType UnitType { get; set; }

        public int DisplayUnitSubType { get; set; }

        [Required]
        [Display(Name = "Objective")]
        public ResponseObjective ObjectiveType { get; set; }

        public string Description { get; set; }

        [Display(Name = "Is Primary")]
        public bool IsPrimaryResponse { get; set; }

        /// <summary>
        /// Both bounds are nullable, so either side may be left unset.
        /// </summary>
        [Display(Name = "Lower Bound")]
        public double? LowerBound { get; set; }

        [Display(Name = "Upper Bound")]
        public double? UpperBound { get; set; }
    }
}
