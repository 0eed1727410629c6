/*
 * Collects clicked positions into a list and mirrors them in a preview polyline obtained from the
 * host. When collection finishes with at least two points, it builds a queue shape from those
 * points. Finishing always destroys the preview and starts an empty list, whether or not a shape
 * was made.
 */
using System.Collections.Generic;
using App.Drawing;
using AgentModel;
using App.Tokens;
using AgentPopulations;
using App.Model2;
using App.ModelHelper;
using AldaLix;

namespace Displays
{
	internal class PolylineCollector : ICollectionTool
	{
		private IPolylineBuilder line;

		private readonly ObjectHost host;

		private readonly ChartSettings relationshipType;

		private readonly string relationshipName;

		private List<Vector3> points = new List<Vector3>();

		public PolylineCollector(ObjectHost Owner, ChartSettings relationshipType) : this(Owner, relationshipType, (string)null)
		{
		}

		public PolylineCollector(ObjectHost Owner, ChartSettings relationshipType, string relationshipName)
		{
			this.relationshipType = relationshipType;
			this.host = Owner;
			this.relationshipName = relationshipName;
		}

		public TargetSet CollectPoint(Vector3 place, IDisplayContainer hitElement, IConstructionHost constructionHost)
		{
			// The first point creates the preview line at the place. Each later point pins the
			// trailing vertex to the click and then adds a new trailing vertex, which
			// AdjustLastPoint drags until the next click.
			if (this.points.Count == 0)
			{
				this.line = this.host.Htr.CreateLineAt(place);
			}
			else
			{
				this.line.AdjustLastPointTo(place);
				this.line.AddPoint();
			}
			this.points.Add(place);
			return TargetSet.Cwi;
		}

		public void AdjustLastPoint(Vector3 place, IConstructionHost constructionHost)
		{
			// The line is null before the first point and after CancelCollection, so pointer moves
			// in those states do nothing.
			if (this.line != null)
			{
				this.line.AdjustLastPointTo(place);
			}
		}

		public OptionalTarget FinishCollection(ChangeKind Owner, Vector3 place)
		{
			// A single click or no clicks yields no shape, and the result is CwL.
			if (this.points.Count >= 2)
			{
				QueueShape Element;
				// A null relationshipType builds a plain queue through ObjectHost. Otherwise the
				// queue is named and built through ObjectView, using the stored name, which may be
				// null.
				if (this.relationshipType == null)
				{
					Element = ((ObjectHost)Owner).CreateQueue(this.points, true);
				}
				else
				{
					Element = ((ObjectView)Owner).CreateNamedQueue(this.points, this.relationshipType, this.relationshipName);
				}
				this.CancelCollection();
				return OptionalTarget.A((IDisplayContainer)Element);
			}
			this.CancelCollection();
			return OptionalTarget.CwL;
		}

		public void CancelCollection()
		{
			if (this.line != null)
			{
				this.line.Destroy();
				this.line = null;
			}
			// A new list is assigned instead of clearing the old one, so the list already handed
			// to CreateQueue or CreateNamedQueue is left unchanged.
			this.points = new List<Vector3>();
		}
	}
}
