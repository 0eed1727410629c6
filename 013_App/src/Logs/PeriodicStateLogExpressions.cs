/*
 * Holds the collection of periodic state log expressions. It creates new members, and it reads
 * each member from XML through PeriodicStateLogExpression.Read. Each collection notification is
 * forwarded to the model's PeriodicStateStatistics object. When Model is null, the notifications
 * are skipped, and the removal hook returns null.
 */
using System.Xml;
using AddInContexts;
using App.Experimentation;
using App.Expressions2;
using App.Facility;

namespace Logs
{
    internal class PeriodicStateLogExpressions : LogExpressionCollection<PeriodicStateLogExpression>
    {
        public PeriodicStateLogExpressions(FacilityModel model) : base(model)
        {
        }
        
        protected override PeriodicStateLogExpression CreateLogExpression(FacilityModel model)
        {
            return new PeriodicStateLogExpression(model);
        }
        
        protected override void NotifyLogExpressionInserted(PeriodicStateLogExpression expression, int index, object state)
        {
            // The insertion index and the caller's state object pass through unchanged, so the
            // handler can place the expression and restore any values carried in state.
            Model?.PeriodicStateStatistics.ProcessInsertion(expression, index, state);
        }
        
        protected override object NotifyLogExpressionRemoved(PeriodicStateLogExpression expression)
        {
            // Whatever the model handler returns becomes the removal result that the base
            // collection keeps.
            return Model?.PeriodicStateStatistics.ProcessChange(expression);
        }
        
        protected override void NotifyLogExpressionChanged(PeriodicStateLogExpression expression, int index)
        {
            // The index of the changed expression goes to the model's ProcessRemoval.
            Model?.PeriodicStateStatistics.ProcessRemoval(expression, index);
        }
        
        protected override string LogExpressionsXmlElement
        {
            get { return "PeriodicStateStatisticLogExpressions"; }
        }
        
        protected override PeriodicStateLogExpression CreateFromXml(XmlReader reader, LoadContext context)
        {
            // Read returns null for elements that do not belong to this expression type.
            return PeriodicStateLogExpression.Read(reader, context, Model);
        }
    }
}
