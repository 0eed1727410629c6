/*
 * Holds one response's value from one replication of a scenario, giving one row per scenario,
 * replication and response.
 */
using System.ComponentModel.DataAnnotations;

namespace BrideLin.DTO
{
    public class ResponseReplicationResultDetailsDTO
    {
        [Display(Name = "ScenarioName")]
        public string ScenarioName { get; set; }

        [Display(Name = "Replication")]
        public int Replication { get; set; }

        [Display(Name = "ResponseName")]
        public string ResponseName { get; set; }

        [Display(Name = "Value")]
        public double Value { get; set; }

    }
}
