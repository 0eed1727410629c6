/*
 * Collection of constraint log expressions saved under its own XML element. Items are created and
 * read through ConstraintLogExpression, and each change, insertion or removal notice is forwarded
 * to the owning model's Constraints. A notice is skipped when no model is set.
 */
using System.Xml;
using AddInContexts;
using App.Experimentation;
using App.Expressions2;
using App.Facility;

namespace Logs
{
	internal class ConstraintExpressionList : LogExpressionCollection<ConstraintLogExpression>
	{
		public ConstraintExpressionList(FacilityModel model) : base(model)
		{
		}

		protected override string LogExpressionsXmlElement
		{
			get
			{
				return "ConstraintLogExpressions";
			}
		}

		protected override ConstraintLogExpression CreateFromXml(XmlReader reader, LoadContext context)
		{
			return ConstraintLogExpression.ReadFromXml(reader, context, this.Model);
		}

		protected override ConstraintLogExpression CreateLogExpression(FacilityModel model)
		{
			return new ConstraintLogExpression(model);
		}

		protected override void NotifyLogExpressionChanged(ConstraintLogExpression logExpression, int index)
		{
			this.Model?.Constraints.ProcessRemoval(logExpression, index);
		}

		protected override void NotifyLogExpressionInserted(ConstraintLogExpression logExpression, int index, object item)
		{
			this.Model?.Constraints.ProcessInsertion(logExpression, index, item);
		}

		protected override object NotifyLogExpressionRemoved(ConstraintLogExpression logExpression)
		{
			// The object returned by the model goes back to the base collection; it is null when
			// there is no model.
			return this.Model?.Constraints.ProcessChange(logExpression);
		}
	}
}
