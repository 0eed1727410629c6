using Harvesting;
using Numeric;

namespace App.Validation
{
    /// <summary>
    /// Base for model items that host queues; it only passes construction through to ModelItem.
    /// </summary>
    public abstract class QueueHost : ModelItem
    {
        public QueueHost(QueueHostDefinition definition, HostOptions options) : base(definition, options) { }
    }
}
