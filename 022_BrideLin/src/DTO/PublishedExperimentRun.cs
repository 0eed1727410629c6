/*
 * Describes a published experiment run and who may see it. It holds the run's names, model,
 * project and author, and the model time window. It also holds the source experiment and run ids,
 * its user and group viewers, dashboards and add-in parameters. Analysis settings include
 * confidence level, warm-up hours, percentile bounds, default replication count and a primary
 * response. The two viewer classes hold only a name, plus an id for groups.
 */
using System;

namespace BrideLin.DTO
{
    public class PublishedExperimentRunDTO
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Description { get; set; }
        public int PublishedExperimentRunId { get; set; }

        public string ModelName { get; set; }

        public string ProjectName { get; set; }

        public string Author { get; set; }

        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime ModelStartTime { get; set; }

        /// <summary>
        /// Nullable end paired with ModelStartTime. Both are unspecified-kind model times, while
        /// PublishDate is UTC.
        /// </summary>
        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? ModelEndTime { get; set; }

        public string ExperimentName { get; set; }

        public int ExperimentId { get; set; }

        public string CreatorName { get; set; }

        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime PublishDate { get; set; }

        public int ExperimentRunId { get; set; }

        public PublishedExperimentRunUserViewerDTO[] UserViewers { get; set; }

        public PublishedExperimentRunGroupViewerDTO[] GroupViewers { get; set; }

        public ScenarioPlanResultsDashboardDTO[] PublishedExperimentDashboards { get; set; }

        public AddInParametersInfoDTO PublishedAddInParametersInfo { get; set; }

        public GalteZa.ExperimentConfidenceLevelType RiskAnalysisConfidenceLevel { get; set; }

        public double WarmUpPeriodHours { get; set; }

        public int UpperPercentile { get; set; }

        public int LowerPercentile { get; set; }

        public int DefaultReplicationsRequired { get; set; }

        public TimeOptionsDTO TimeOptions { get; set; }

        public string PrimaryResponse { get; set; }

    }


    public class PublishedExperimentRunUserViewerDTO
    {
        public string Name { get; set; }
    }

    public class PublishedExperimentRunGroupViewerDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }

    }


}
