/*
 * Defines the log expression type for periodic state statistics. It gives its base class the
 * model's periodic-state expression list for counting and name lookup, along with the warning
 * texts, the property description and the XML element name. Read builds an expression from XML
 * only when the reader is positioned on this type's element.
 */
using System.Xml;
using AddInContexts;
using App.Facility;
using ValueProviders;

namespace App.Experimentation
{
    internal class PeriodicStateLogExpression : LogExpressionBase
    {
        private const string XmlElementName = "PeriodicStateStatisticLogExpression";
        
        public PeriodicStateLogExpression(FacilityModel model) : base(model)
        {
        }
        
        protected override int GetLogExpressionCount(FacilityModel model)
        {
            return model.GetPeriodicStateLogExpressions().Count;
        }
        
        protected override bool HasNamedExpression(FacilityModel model, string name)
        {
            // Find returns null when nothing matches, so this is true only if some expression's
            // name equals the given name exactly; the == comparison is case-sensitive.
            return model.GetPeriodicStateLogExpressions().Find(expression => expression.GetName() == name) != null;
        }
        
        protected override string WarningNomenPrefix
        {
            // Warning names for this expression kind start with this prefix.
            get { return "PeriodicStateStatisticLogExpression_"; }
        }
        
        protected override string WarningHeading
        {
            get { return ResourceStrings.aaD(); }
        }
        
        protected override string WarningContent
        {
            // The resource format string receives this expression's name as its argument.
            get { return string.Format(ResourceStrings.aac(), GetName()); }
        }
        
        protected override string ExpressionPropertyDescription
        {
            get { return ResourceStrings.aaC(); }
        }
        
        protected override string LogExpressionXmlElement
        {
            get { return XmlElementName; }
        }
        
        internal static PeriodicStateLogExpression Read(XmlReader reader, LoadContext context, FacilityModel model)
        {
            // Any other element makes Read return null without reading anything; the caller can
            // then try another reader on the same element.
            if (reader.Name == XmlElementName)
            {
                // A fresh instance comes from the model's CreateBuffer. Its fields are then filled
                // from the XML in the next step.
                PeriodicStateLogExpression expression = model.CreateBuffer();
                expression.ReadXml(reader, context);
                return expression;
            }
            return null;
        }
    }
}
