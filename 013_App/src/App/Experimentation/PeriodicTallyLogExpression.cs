/*
 * Defines the log-expression type for periodic tally statistic records, tied to a facility model.
 * The base class works out how many such expressions exist and whether a name is taken by asking
 * the model's periodic-tally expression list. FromXml recognises only this type's XML element and
 * hands the reader to the new expression to fill in.
 */
#nullable enable
using System.Xml;
using App.Facility;
using AddInContexts;
using ValueProviders;

namespace App.Experimentation
{
    class PeriodicTallyLogExpression : LogExpressionBase
    {
        /// <summary>
        /// Used both when writing (through LogExpressionXmlElement) and when matching in FromXml,
        /// so one value keeps save and load in step.
        /// </summary>
        private const string XmlElementName = "PeriodicTallyStatisticLogExpression";

        public PeriodicTallyLogExpression(FacilityModel? parentCollection)
            : base(parentCollection)
        {
        }

        protected override int GetLogExpressionCount(FacilityModel parentCollection)
        {
            // Counts the model's whole periodic-tally expression list, not only this expression.
            return parentCollection.GetPeriodicTallyLogExpressions().Count;
        }

        protected override bool HasNamedExpression(FacilityModel parentCollection, string expressionName)
        {
            // Names are compared with ==, so the match is exact and case-sensitive here.
            return parentCollection.GetPeriodicTallyLogExpressions().Find((PeriodicTallyLogExpression expr) => expr.GetName() == expressionName) != null;
        }

        protected override string? WarningNomenPrefix => "PeriodicTallyStatisticLogExpression_";

        protected override string WarningHeading => ResourceStrings.aBB();

        protected override string WarningContent => string.Format(ResourceStrings.aBa(), GetName());

        protected override string ExpressionPropertyDescription => ResourceStrings.aBA();

        protected override string LogExpressionXmlElement => XmlElementName;

        internal static PeriodicTallyLogExpression? FromXml(XmlReader reader, LoadContext errCtx, FacilityModel parentCollection)
        {
            // Any other element name returns null and leaves the reader where it is.
            if (reader.Name == XmlElementName)
            {
                // The expression is obtained from the parent model before ReadXml fills in its
                // settings from the current element.
                PeriodicTallyLogExpression expression = parentCollection.CreateCounter();
                expression.ReadXml(reader, errCtx);
                return expression;
            }
            return null;
        }
    }
}
