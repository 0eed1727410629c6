/*
 * Carries the editable settings of an existing experiment: its name, start and end times, warm-up,
 * confidence level, percentiles and default replication count, each with its own validation.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.Commands
{
    public class EditExperiment : ICommand
    {
        public int Id { get; set; }

        /// <summary>
        /// Required rejects null or blank names; unlike CreateExperiment, no character filter
        /// applies here.
        /// </summary>
        [Display(Name = "Experiment Name")]
        [Required(ErrorMessage = "Name is required")]
        public string Name { get; set; }

        /// <summary>
        /// The expected kind is DateTimeKind.Unspecified, meaning a time marked neither UTC nor
        /// local.
        /// </summary>
        [Display(Name = "Starting Time")]
        [Required(ErrorMessage = "Starting Time is required")]
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime StartingTime { get; set; }

        /// <summary>
        /// Range(0, ...) accepts 0 and rejects any negative value such as -1.
        /// </summary>
        [Display(Name = "Ending Time Hours")]
        [Range(0, double.MaxValue, ErrorMessage = "Ending Time must be at least zero.")]
        public double EndingTimeHours { get; set; }

        /// <summary>
        /// Same bounds as EndingTimeHours: zero passes, negatives fail.
        /// </summary>
        [Display(Name = "Warm-up Period Hours")]
        [Range(0, double.MaxValue, ErrorMessage = "Warm-Up must be at least zero.")]
        public double WarmUpPeriodHours { get; set; }

        [Display(Name = "Confidence Level")]
        public Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType ConfidenceLevel { get; set; }

        /// <summary>
        /// Held as bytes, so each percentile lies in 0 to 255; no Range attribute narrows them
        /// further.
        /// </summary>
        [Display(Name = "Upper Percentile")]
        public byte UpperPercentile { get; set; }

        [Display(Name = "Lower Percentile")]
        public byte LowerPercentile { get; set; }

        /// <summary>
        /// An unset int is 0, which Range(1, ...) rejects, so at least 1 must be sent.
        /// </summary>
        [Display(Name = "Default #Replications")]
        [Range(1, int.MaxValue, ErrorMessage = "Default Replications must be greater than zero.")]
        public int DefaultReplicationsRequired { get; set; }

        public string CommandDescription 
        {
            get
            {
                return "Edited experiment";
            }
        }

        public PermissionEnum RequiredPermission
        {
            get
            {
                return PermissionEnum.EditExperiment;
            }
        }
    }
}
