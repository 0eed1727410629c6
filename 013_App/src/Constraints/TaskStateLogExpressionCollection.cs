/*
 * Specialises the generic log expression collection for task-state expressions. It names the XML
 * container element, creates ProcessCollection items and forwards list notifications to the
 * model's TaskStates. When Model is null the notifications do nothing and the removal notification
 * returns null.
 */
using System.Xml;
using AddInContexts;
using App.Elements;
using App.Expressions2;
using App.Facility;

namespace Constraints
{
	internal class TaskStateLogExpressionCollection : LogExpressionCollection<ProcessCollection>
	{
		public TaskStateLogExpressionCollection(FacilityModel nmf) : base(nmf)
		{
		}

		protected override string LogExpressionsXmlElement => "TaskStateLogExpressions";

		protected override ProcessCollection CreateFromXml(XmlReader xR, LoadContext StV)
		{
			return ProcessCollection.FromXml(xR, StV, Model);
		}

		protected override ProcessCollection CreateLogExpression(FacilityModel nmf)
		{
			return new ProcessCollection(nmf);
		}

		protected override void NotifyLogExpressionChanged(ProcessCollection logExpression, int index)
		{
			Model?.TaskStates.ProcessRemoval(logExpression, index);
		}

		protected override void NotifyLogExpressionInserted(ProcessCollection logExpression, int insertIndex, object removalState)
		{
			Model?.TaskStates.ProcessInsertion(logExpression, insertIndex, removalState);
		}

		protected override object NotifyLogExpressionRemoved(ProcessCollection logExpression)
		{
			return Model?.TaskStates.ProcessChange(logExpression);
		}
	}
}
