/*
 * Collection of periodic tally log expressions for a facility model. It creates new expressions
 * bound to that model and reads them from XML through PeriodicTallyLogExpression.FromXml. Each
 * insertion, removal or change is forwarded to the model's PeriodicTallyStatistics container,
 * whose handlers keep the records' columns in step; without a model these notifications are
 * skipped.
 */
#nullable enable
using System.Xml;
using App.Experimentation;
using App.Facility;
using AddInContexts;
using App.Expressions2;

namespace Logs
{
    class PeriodicTallyLogExpressions : LogExpressionCollection<PeriodicTallyLogExpression>
    {
        public PeriodicTallyLogExpressions(FacilityModel? parentItem)
            : base(parentItem)
        {
        }

        protected override PeriodicTallyLogExpression CreateLogExpression(FacilityModel parent)
        {
            // New expressions share this collection's parent model.
            return new PeriodicTallyLogExpression(parent);
        }

        protected override void NotifyLogExpressionInserted(PeriodicTallyLogExpression expression, int position, object? data)
        {
            // position and data are passed through unchanged to the container.
            this.Model?.PeriodicTallyStatistics.ProcessInsertion(expression, position, data);
        }

        protected override object? NotifyLogExpressionRemoved(PeriodicTallyLogExpression expression)
        {
            // The container's return value goes back to the base class; it is null when there is
            // no model.
            return this.Model?.PeriodicTallyStatistics.ProcessChange(expression);
        }

        protected override void NotifyLogExpressionChanged(PeriodicTallyLogExpression expression, int oldPosition)
        {
            this.Model?.PeriodicTallyStatistics.ProcessRemoval(expression, oldPosition);
        }

        protected override string LogExpressionsXmlElement => "PeriodicTallyStatisticLogExpressions";

        /// <summary>
        /// Null comes back for elements that are not periodic tally expressions.
        /// </summary>
        protected override PeriodicTallyLogExpression? CreateFromXml(XmlReader reader, LoadContext errCtx)
        {
            return PeriodicTallyLogExpression.FromXml(reader, errCtx, Model);
        }
    }
}
