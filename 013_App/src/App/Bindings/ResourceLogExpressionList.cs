/*
 * Keeps the resource usage log expressions of a facility model as a list. It creates new items,
 * reports each insert, removal and change to the model's ResourceUsages object, and reads and
 * writes its own XML element. On save, the name of the model's current definition is written as an
 * attribute. On load, ReadXmlAttributes captures that name as state, and AfterReadXml uses it to
 * choose the current definition among the loaded expressions. So the attribute must be read before
 * AfterReadXml runs.
 */
using System.Linq;
using System.Xml;
using App.Tables;
using App.Facility;
using Parsing;
using AddInContexts;
using App.Expressions2;
using Csv;
namespace App.Bindings
{
    internal sealed class ResourceLogExpressionList : LogExpressionCollection<ResourceUsageLogExpression>
    {
        public ResourceLogExpressionList(FacilityModel model) : base(model) { }
        protected override ResourceUsageLogExpression CreateLogExpression(FacilityModel model)
        {
            return new ResourceUsageLogExpression(model);
        }
        protected override void NotifyLogExpressionInserted(ResourceUsageLogExpression expression, int index, object state)
        {
            // When Model is null the notification is dropped. The same holds for the removal and
            // change notifications below.
            Model?.ResourceUsages.a(expression, index, state);
        }
        protected override object NotifyLogExpressionRemoved(ResourceUsageLogExpression expression)
        {
            // Returns null when there is no model. Otherwise the returned object is passed back as
            // the state of this removal.
            return Model?.ResourceUsages.B(expression);
        }
        protected override void NotifyLogExpressionChanged(ResourceUsageLogExpression expression, int index)
        {
            Model?.ResourceUsages.A(expression, index);
        }
        protected override string LogExpressionsXmlElement
        {
            get { return "ResourceLogExpressions"; }
        }
        protected override void WriteXmlAttributes(XmlWriter writer)
        {
            base.WriteXmlAttributes(writer);
            // The attribute is written only when a current definition exists. If it is absent, the
            // name captured on load stays null.
            if (Model.GetCurrentDefinition() != null)
            {
                XmlHelper.B(writer, "OwnerGanttGroupingExpression",
                    Model.GetCurrentDefinition().GetName());
            }
        }
        protected override object ReadXmlAttributes(XmlReader reader)
        {
            string capturedOwnerName = null;
            //required for group expression link.
            XmlHelper.A(reader, "OwnerGanttGroupingExpression",
                value => capturedOwnerName = value
            );
            // The captured name becomes the state object that is later handed to AfterReadXml.
            return capturedOwnerName;
        }
        protected override ResourceUsageLogExpression CreateFromXml(XmlReader reader,
            LoadContext context)
        {
            return ResourceUsageLogExpression.ReadFromXml(reader, context, Model);
        }
        protected override void AfterReadXml(object state)
        {
            string ownerName = (string)state;
            // Picks the first loaded expression whose name matches according to NameComparer.a. If
            // none matches, FirstOrDefault yields null, and null becomes the current definition.
            Model.SetCurrentDefinition(Model.GetResourceLogExpressions().FirstOrDefault<App.Tables.ResourceUsageLogExpression>(
                expression => NameComparer.a(expression.GetName(), ownerName)));
            base.AfterReadXml(state);
        }
    }
}
