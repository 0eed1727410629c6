/*
 * Holds the name, description and model for publishing plan results, and derives an id from the
 * name.
 */
using System.Linq;

namespace BrideLin.Commands
{
    public class PublishPlanResultsOptions
    {
        public string PublishName { get; set; }
        public string PublishDescription { get; set; }
        public string ModelToPublish { get; set; }
        /// <summary>
        /// Recomputed on each read by keeping letters and digits only, so "Q3 Plan-A" gives
        /// "Q3PlanA"; a null PublishName makes LINQ throw ArgumentNullException.
        /// </summary>
        public string PublishId => new string(PublishName.Where(c => char.IsLetterOrDigit(c)).ToArray());
    }
}
