/*
 * Holds what is shown and edited about one model: its identity, its project, upload and save
 * details, and the users and groups allowed to experiment. It also carries time settings, risk
 * analysis thresholds and colors, retention spans and alert subscriptions. ModelPathName is the
 * only derived value. ExperimentsOwnedByModelDTO is a separate small record pairing an experiment
 * name with its creator id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace BrideLin.DTO
{
    /// <summary>
    /// A name and creator id for one experiment.
    /// </summary>
    public class ExperimentsOwnedByModelDTO
    {
        public string Name { get; set; }

        public string CreatorId { get; set; }
    }

    public class ModelDTO
    {
        public int Id { get; set; }
        [Display(Name = "Model Name")]
        public string Name { get; set; }
        public string Author { get; set; }

        /// <summary>
        /// Joins project and model names with a spaced backslash: project "Plant" and model "Line1"
        /// give "Plant \ Line1". A null ProjectName gives " \ Line1".
        /// </summary>
        public string ModelPathName => string.Format(@"{0} \ {1}", ProjectName, Name);
        public int ProjectId { get; set; }

        [Display(Name = "Project Name")]
        public string ProjectName { get; set; }
        public string ActualProjectName { get; set; }
        public string OriginalFileName { get; set; }
        [Display(Name = "Owner")]
        public string ProjectOwner { get; set; }
        /// <summary>
        /// The UTC upload instant; DisplayUploadDateTime shares the "Uploaded" label and holds a
        /// preformatted string set separately.
        /// </summary>
        [Display(Name = "Uploaded")]
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime ProjectUploadDateTime { get; set; }

        [Display(Name = "Uploaded")]
        public string DisplayUploadDateTime { get; set; }
        public string ProjectFileStorageName { get; set; }
        public ModelUserExperimenterDTO[] UserExperimenters { get; set; }
        public ModelGroupExperimenterDTO[] GroupExperimenters { get; set; }
        public ExperimentControlDTO[] ExperimentControlSchema { get; set; }
        public string ModelingWarnings { get; set; }
        public double RiskAnalysisHighRiskThreshold { get; set; }
        public double RiskAnalysisMediumRiskThreshold { get; set; }
        /// <summary>
        /// Both risk colors are held as text here, and their format is left to whatever sets them.
        /// </summary>
        public string RiskAnalysisHighRiskColor { get; set; }
        public string RiskAnalysisMediumRiskColor { get; set; }

        public string StartUsingCurrentTimeZoneIdentifier { get; set; }

        public TimeOptionsDTO TimeOptions { get; set; }

        [ExpectedDateTimeKind()]
        public DateTime StartTime { get; set; }

        [ExpectedDateTimeKind()]
        public DateTime? EndTime { get; set; }

        [Display(Name = "Saved Date")]
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime? ProjectSavedDate { get; set; }

        [Display(Name = "Saved In Version")]
        public string ProjectSavedInVersion { get; set; }
        public string IconPngBase64 { get; set; }

        /// <summary>
        /// Both are durations; nothing in this class enforces a positive value.
        /// </summary>
        public TimeSpan PlanRetention { get; set; }
        public TimeSpan ExperimentRunRetention { get; set; }

        public string[] PurgeFailureAlertSubscriptions { get; set; }

        public bool IsEssentials { get; set; }
    }
}
