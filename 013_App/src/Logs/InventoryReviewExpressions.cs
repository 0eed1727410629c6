/*
 * Typed collection of the model's inventory review expressions. The generic base calls back here
 * for the XML wrapper element name and for new items, either read from XML through
 * InventoryReviewExpression.ReadFromXml or created fresh for a model. It also calls back to
 * forward insert, change and remove notifications to the model's InventoryReviews, whose handlers
 * InventoryReviewLog registers. With no model the notifications do nothing, and the removal one
 * returns null.
 */
using System.Xml;

using AddInContexts;
using App.Experimentation;
using App.Expressions2;
using App.Facility;

namespace Logs
{
	/// <summary>
	/// Collection of the user-created log expressions for the Inventory Review Log.
	/// </summary>
	internal class InventoryReviewExpressions : LogExpressionCollection<InventoryReviewExpression>
	{
		public InventoryReviewExpressions(FacilityModel model) : base(model) { }

		protected override string LogExpressionsXmlElement
		{
			get
			{
				return "InventoryReviewLogExpressions";
			}
		}

		protected override InventoryReviewExpression CreateFromXml(XmlReader reader, LoadContext context)
		{
			return InventoryReviewExpression.ReadFromXml(reader, context, this.Model);
		}

		protected override InventoryReviewExpression CreateLogExpression(FacilityModel model)
		{
			return new InventoryReviewExpression(model);
		}

		protected override void NotifyLogExpressionChanged(InventoryReviewExpression expression, int index)
		{
			this.Model?.InventoryReviews.ProcessRemoval(expression, index);
		}

		protected override void NotifyLogExpressionInserted(InventoryReviewExpression expression, int index, object state)
		{
			this.Model?.InventoryReviews.ProcessInsertion(expression, index, state);
		}

		protected override object NotifyLogExpressionRemoved(InventoryReviewExpression expression)
		{
			return this.Model?.InventoryReviews.ProcessChange(expression);
		}
	}
}
