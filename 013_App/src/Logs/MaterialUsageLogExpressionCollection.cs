/*
 * Holds the material usage log expressions of a facility model. It tells the base collection which
 * XML element wraps them and how to read or create one, and it forwards insert, change and remove
 * notifications to the model's MaterialUsages container.
 */
namespace Logs {
    using Dorvetec;
    using System.Xml;

    internal class MaterialUsageLogExpressionCollection : App.Expressions2.LogExpressionCollection<App.Experimentation.MaterialUsageExpression> {
        public MaterialUsageLogExpressionCollection(App.Facility.FacilityModel model)
          : base(model) {
        }

        protected override string LogExpressionsXmlElement {
            get { return "MaterialUsageLogExpressions"; }
        }

        protected override global::App.Experimentation.MaterialUsageExpression CreateFromXml(XmlReader reader, global::AddInContexts.LoadContext context) {
            return global::App.Experimentation.MaterialUsageExpression.ReadFromXml(reader, context, this.Model);
        }

        protected override global::App.Experimentation.MaterialUsageExpression CreateLogExpression(global::App.Facility.FacilityModel model) {
            return new global::App.Experimentation.MaterialUsageExpression(model);
        }

        /// <summary>
        /// Each hook uses ?. on Model, so nothing is forwarded when there is no model. Note that
        /// the change hook forwards to ProcessRemoval and the removal hook below forwards to
        /// ProcessChange.
        /// </summary>
        protected override void NotifyLogExpressionChanged(global::App.Experimentation.MaterialUsageExpression expression, int index) {
            this.Model?.MaterialUsages.ProcessRemoval(expression, index);
        }

        protected override void NotifyLogExpressionInserted(global::App.Experimentation.MaterialUsageExpression expression, int index, object state) {
            this.Model?.MaterialUsages.ProcessInsertion(expression, index, state);
        }

        /// <summary>
        /// Returns the container's result, or null when Model is null.
        /// </summary>
        protected override object NotifyLogExpressionRemoved(global::App.Experimentation.MaterialUsageExpression expression) {
            return this.Model?.MaterialUsages.ProcessChange(expression);
        }
    }
}
