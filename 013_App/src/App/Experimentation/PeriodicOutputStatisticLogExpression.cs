/*
 * Defines the log expression kind that adds computed columns to the periodic output statistic log.
 * It gives the shared base class the model's list of these expressions, the warning texts and the
 * XML element name used when the model is saved and loaded.
 */
namespace App.Experimentation {
    using AddInContexts;
    using App.Facility;
    using Dorvetec;
    using System.Xml;
    using ValueProviders;

    internal class PeriodicOutputStatisticLogExpression : LogExpressionBase {
        private const string XmlElementName = "PeriodicOutputStatisticLogExpression";

        public PeriodicOutputStatisticLogExpression(FacilityModel model)
          : base(model) {
        }

        protected override int GetLogExpressionCount(FacilityModel model) {
            return model.GetPeriodicOutputStatisticLogExpressions().Count;
        }

        /// <summary>
        /// Names are compared with a case-sensitive ==, so two names that differ only in letter
        /// case count as different here.
        /// </summary>
        protected override bool HasNamedExpression(FacilityModel model, string expressionName) {
            return model.GetPeriodicOutputStatisticLogExpressions().Find((PeriodicOutputStatisticLogExpression b) => b.GetName() == expressionName) != null;
        }

        protected override string WarningNomenPrefix {
            get { return "PeriodicOutputStatisticLogExpression_"; }
        }

        protected override string WarningHeading {
            get { return ResourceStrings.aab(); }
        }

        protected override string WarningContent {
            get { return string.Format(ResourceStrings.aaB(), this.GetName()); }
        }

        protected override string ExpressionPropertyDescription {
            get { return ResourceStrings.aaa(); }
        }

        protected override string LogExpressionXmlElement {
            get { return PeriodicOutputStatisticLogExpression.XmlElementName; }
        }

        /// <summary>
        /// Only builds an expression when the reader is on this element. For any other element it
        /// returns null without reading, and the caller handles that node. The new instance comes
        /// from model.CreateGate and then reads its own state.
        /// </summary>
        internal static PeriodicOutputStatisticLogExpression FromXml(XmlReader reader, LoadContext context, FacilityModel model) {
            if (reader.Name == PeriodicOutputStatisticLogExpression.XmlElementName) {
                PeriodicOutputStatisticLogExpression expression = model.CreateGate();
                expression.ReadXml(reader, context);
                return expression;
            }

            return null;
        }
    }
}
