/*
 * Carries the details of a published plan: its names, description, model and model id, creator,
 * publish date, scenario control values, project, author and model time window. PublishDate and
 * CreatorId are marked Required. PublishDate is UTC while the model times have unspecified kind.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{

    public class PublishedPlanDetails
    {
        public string Name { get; set; }

        public string FullName { get; set; }

        public string Description { get; set; }

        public string ModelName { get; set; }

        public string CreatorName { get; set; }

        [Required]
        [ExpectedDateTimeKind(DateTimeKind.Utc)]
        public DateTime PublishDate { get; set; }

        public int ModelId { get; set; }

        public NameValuePairDTO[] ScenarioControlValues { get; set; }

        [Required]
        public string CreatorId { get; set; }

        public string UpdatedById { get; set; }

        public string ProjectName { get; set; }

        public string Author { get; set; }

        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime ModelStartTime { get; set; }

        [ExpectedDateTimeKind(DateTimeKind.Unspecified)]
        public DateTime? ModelEndTime { get; set; }

    }
}
