/*
 * Specializes LogExpressionBase for resource usage. Counting and name lookup go to the model's
 * resource log expression list, all three Gantt display options are enabled, and warnings use a
 * fixed name prefix and texts from ResourceStrings. The static ReadFromXml builds an item through
 * the model only when the reader is positioned on this type's element.
 * ResourceLogExpressionList.CreateFromXml loads its items through it.
 */
using System.Runtime.CompilerServices;
using System.Xml;
using App.Facility;
using AddInContexts;
using App.Collections;
using App.Expressions2;
using ValueProviders;
/// <summary>
/// Class for log expressions of resources, also known as Resource Usage
/// log expressions.
/// </summary>
namespace App.Tables
{
    internal class ResourceUsageLogExpression : LogExpressionBase
    {
        /// <summary>
        /// The XML root element for resource log expressions.
        /// </summary>
        private const string XmlElementName = "ResourceLogExpression";
        /// <summary>
        /// Creates a new <c>ResourceUsageLogExpression</c>.
        /// </summary>
        /// <param name="model">the facility model that owns these
        /// log expressions.</param>
        public ResourceUsageLogExpression(FacilityModel model)
            : base(model) { }
        protected override int GetLogExpressionCount(FacilityModel model)
        {
            // The count comes from the model's whole resource log expression list, not from this
            // instance.
            return model.GetResourceLogExpressions().Count;
        }
        protected override bool HasNamedExpression(FacilityModel model, string name)
        {
            // Names are matched with exact ordinal string equality. The owner link in
            // ResourceLogExpressionList uses NameComparer.a instead.
            return model.GetResourceLogExpressions().Find(expression => expression.GetName() == name) != null;
        }
        protected override bool SupportsGanttDisplayType
        {
            get { return true; }
        }
        protected override bool SupportsGanttShowInTooltips
        {
            get { return true; }
        }
        protected override bool SupportsGanttShowInDropdowns
        {
            get { return true; }
        }
        protected override string WarningNomenPrefix
        {
            get { return "ResourceUsageLogExpression_"; }
        }
        protected override string WarningHeading
        {
            get { return ResourceStrings.afP(); }
        }
        protected override string WarningContent
        {
            // Inserts this expression's current name into the formatted warning text.
            get { return string.Format(ResourceStrings.afo(), GetName()); }
        }
        protected override string ExpressionPropertyDescription
        {
            get { return ResourceStrings.afO(); }
        }
        protected override string LogExpressionXmlElement
        {
            get { return XmlElementName; }
        }
        internal static ResourceUsageLogExpression ReadFromXml(XmlReader reader, LoadContext context, FacilityModel model)
        {
            // On any other element the method returns null and leaves the reader where it is, so
            // the caller must handle a null item.
            if (reader.Name == XmlElementName)
            {
                // The item is created by the model rather than by the constructor, and ReadXml
                // then fills it from the current element.
                ResourceUsageLogExpression expression = model.CreateItem();
                expression.ReadXml(reader, context);
                return expression;
            }
            else
            {
                return null;
            }
        }
    }
}
