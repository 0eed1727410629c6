/*
 * Log expression for transporter usage logs. It supplies its base class with this log's expression
 * count, a name check, the texts for warnings and property descriptions, and the XML element name,
 * and it reads an expression from XML when the reader sits on that element.
 */
using System.Xml;
using AddInContexts;
using ValueProviders;

namespace App.Tables
{
    internal class TransporterUsageLogExpression : LogExpressionBase
    {
        private const string TransporterUsageLogExpressionXmlName = "TransporterUsageLogExpression";
        public TransporterUsageLogExpression(Facility.FacilityModel model) : base(model)
        {
        }

        protected override int GetLogExpressionCount(Facility.FacilityModel model)
        {
            return model.GetTransporterUsageLogExpressions().Count;
        }

        protected override bool HasNamedExpression(Facility.FacilityModel model, string name)
        {
            // Name comparison uses ordinary string equality against the model's usage-log
            // expressions.
            return model.GetTransporterUsageLogExpressions().Find(e => e.GetName() == name) != null;
        }

        protected override bool SupportsGanttShowInTooltips => true;

        protected override string WarningNomenPrefix => "TransporterUsageLogExpression_";

        protected override string WarningHeading => ResourceStrings.TransporterUsageLogExpressionWarningHeading();

        /// <summary>
        /// The warning text has this expression's name formatted into the resource string.
        /// </summary>
        protected override string WarningContent => string.Format(ResourceStrings.TransporterUsageLogExpressionWarningContent(), GetName());

        protected override string ExpressionPropertyDescription => ResourceStrings.TransporterUsageLogExpressionPropertyDescription();

        protected override string LogExpressionXmlElement => TransporterUsageLogExpressionXmlName;

        /// <summary>
        /// Returns null without consuming input when the reader is on any other element. Otherwise
        /// the expression comes from model.CreateSink and is filled from the XML.
        /// </summary>
        internal static TransporterUsageLogExpression ReadFromXml(XmlReader reader, LoadContext context, Facility.FacilityModel model)
        {
            if (reader.Name == TransporterUsageLogExpressionXmlName)
            {
                TransporterUsageLogExpression expression = model.CreateSink();

                expression.ReadXml(reader, context);

                return expression;
            }
            return null;
        }
    }
}
