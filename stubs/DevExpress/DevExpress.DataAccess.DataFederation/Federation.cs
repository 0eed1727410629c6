// Stand-in for the data access library's federation model (DevExpress.DataAccess.DataFederation): the sources a
// federated data source joins and its queries (a select's sub-nodes are joins with a condition).
using System.Collections.ObjectModel;

namespace DevExpress.DataAccess.DataFederation
{
    public class Source
    {
        public string Name { get; set; } = string.Empty;

        public object DataSource { get; set; }
    }

    public abstract class QueryNode
    {
        public string Alias { get; set; } = string.Empty;
    }

    public class SelectNode : QueryNode
    {
        public Collection<JoinElement> SubNodes { get; } = new Collection<JoinElement>();
    }

    public class JoinElement
    {
        /// <summary>The join condition, e.g. "[Orders.Id] = [Lines.OrderId]".</summary>
        public string Condition { get; set; } = string.Empty;
    }
}
