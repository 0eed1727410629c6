/*
 * Collection of the periodic output statistic log expressions for a facility model. It reads them
 * from the PeriodicOutputStatisticLogExpressions element, creates new ones bound to the model, and
 * passes insert, remove and change notifications to the model's PeriodicOutputStatistics
 * container. PeriodicStatisticLog subscribes to that container's inserted and changed handlers.
 */
namespace Logs {
    using App.Experimentation;
    using App.Facility;
    using AddInContexts;
    using App.Expressions2;
    using System.Xml;

    internal class PeriodicOutputStatisticLogExpressionCollection : LogExpressionCollection<PeriodicOutputStatisticLogExpression> {
        public PeriodicOutputStatisticLogExpressionCollection(FacilityModel model)
          : base(model) {
        }

        protected override PeriodicOutputStatisticLogExpression CreateLogExpression(FacilityModel model) {
            return new PeriodicOutputStatisticLogExpression(model);
        }

        /// <summary>
        /// The state argument is forwarded unchanged; Model?. skips the call when there is no
        /// model.
        /// </summary>
        protected override void NotifyLogExpressionInserted(PeriodicOutputStatisticLogExpression expression, int index, object state) {
            this.Model?.PeriodicOutputStatistics.ProcessInsertion(expression, index, state);
        }

        protected override object NotifyLogExpressionRemoved(PeriodicOutputStatisticLogExpression expression) {
            return this.Model?.PeriodicOutputStatistics.ProcessChange(expression);
        }

        /// <summary>
        /// Forwards to ProcessRemoval, while the removal hook above forwards to ProcessChange.
        /// </summary>
        protected override void NotifyLogExpressionChanged(PeriodicOutputStatisticLogExpression expression, int index) {
            this.Model?.PeriodicOutputStatistics.ProcessRemoval(expression, index);
        }

        protected override string LogExpressionsXmlElement {
            get { return "PeriodicOutputStatisticLogExpressions"; }
        }

        protected override PeriodicOutputStatisticLogExpression CreateFromXml(XmlReader reader, LoadContext context) {
            return PeriodicOutputStatisticLogExpression.FromXml(reader, context, this.Model);
        }
    }
}
