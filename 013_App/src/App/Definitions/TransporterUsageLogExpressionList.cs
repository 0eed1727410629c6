/*
 * Collection of transporter usage log expressions. It names the XML element that wraps them,
 * creates them when new or loaded from XML, and forwards change, insertion and removal
 * notifications to the model's TransporterUsages container, which feeds the usage log's schema
 * handlers.
 */
using System.Xml;
using AddInContexts;
using App.Expressions2;
using App.Facility;
using App.Tables;

namespace App.Definitions
{
    internal class TransporterUsageLogExpressionList : LogExpressionCollection<TransporterUsageLogExpression>
    {
        public TransporterUsageLogExpressionList(FacilityModel model) : base(model)
        {
        }
        protected override string LogExpressionsXmlElement
        {
            get
            {
                return "TransporterUsageLogExpressions";
            }
        }


        protected override TransporterUsageLogExpression CreateFromXml(XmlReader reader, LoadContext context)
        {
            // Passes this collection's Model to the expression reader, which returns null when the
            // reader is not on an expression element.
            return TransporterUsageLogExpression.ReadFromXml(reader, context, Model);
        }

        protected override TransporterUsageLogExpression CreateLogExpression(FacilityModel model)
        {
            return new TransporterUsageLogExpression(model);
        }

        protected override void NotifyLogExpressionChanged(TransporterUsageLogExpression expression, int index)
        {
            // Each notification does nothing when Model is null.
            Model?.TransporterUsages.ProcessRemoval(expression, index);
        }

        protected override void NotifyLogExpressionInserted(TransporterUsageLogExpression expression, int index, object tag)
        {
            Model?.TransporterUsages.ProcessInsertion(expression, index, tag);
        }

        protected override object NotifyLogExpressionRemoved(TransporterUsageLogExpression expression)
        {
            // Whatever ProcessChange returns is handed back to the base collection, or null when
            // there is no model.
            return Model?.TransporterUsages.ProcessChange(expression);
        }

    }
}
