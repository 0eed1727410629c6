/*
 * A task-specific collection of log expressions. It names its XML element, reads entries through
 * TaskLogExpression.FromXml using the collection's model, and creates new expressions for a
 * facility. Its change, insert and remove notifications go to the model's Tasks container, where
 * TaskLog registers its handlers. When there is no model, the notifications are skipped and
 * removal returns null.
 */
namespace Logs
{
    using System.Xml;
    using AddInContexts;
    using App.Expressions2;
    using App.Elements;
    using App.Facility;

    class TaskLogExpressionCollection : LogExpressionCollection<TaskLogExpression>
    {
        public TaskLogExpressionCollection(FacilityModel facility)
            : base(facility)
        {
        }

        protected override string LogExpressionsXmlElement
        {
            get { return "TaskLogExpressions"; }
        }

        protected override TaskLogExpression CreateFromXml(XmlReader reader, LoadContext context)
        {
            // Uses the collection's own model rather than a facility passed in.
            return TaskLogExpression.FromXml(reader, context, this.Model);
        }

        protected override TaskLogExpression CreateLogExpression(FacilityModel facility)
        {
            return new TaskLogExpression(facility);
        }

        protected override void NotifyLogExpressionChanged(TaskLogExpression expression, int index)
        {
            var item = this.Model;
            item?.Tasks.ProcessRemoval(expression, index);
        }

        protected override void NotifyLogExpressionInserted(TaskLogExpression expression, int index, object state)
        {
            var item = this.Model;
            item?.Tasks.ProcessInsertion(expression, index, state);
        }

        protected override object NotifyLogExpressionRemoved(TaskLogExpression expression)
        {
            var item = this.Model;
            return item?.Tasks.ProcessChange(expression);
        }
    }
}
