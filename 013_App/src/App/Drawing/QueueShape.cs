namespace App.Drawing
{
	using System.Collections.Generic;
	using AgentPopulations;
	using AldaLix;
	using App.Facility;
	using App.ModelHelper;
	using Displays;

	/// <summary>
	/// A queue drawn in the facility view: the line along which the objects waiting in a queue are
	/// placed, with how they are aligned on it and the options the property panel and menus edit.
	/// </summary>
	internal class QueueShape : GraphicDefinitionBase
	{
		public const string QueueElementName = "Queue";

		public QueueShape(List<Vector3> nodes, ObjectHost host) : this(nodes, host, null)
		{
		}

		/// <summary>
		/// A queue named as the view's named queues are: the name they are created under.
		/// </summary>
		public QueueShape(List<Vector3> nodes, ObjectHost host, string name) : base(nodes, host)
		{
			Name = name;
		}

		/// <summary>The name the queue was created under; null for an unnamed queue.</summary>
		public string Name { get; }

		protected override string XmlElementName
		{
			get
			{
				return QueueElementName;
			}
		}

		public override IDisplayInstance CreateDisplayInstance(IModelScene scene, ChangeKind changeContext, DisplayRole role, Vector3 offset)
		{
			return new QueueDisplay(this, scene, changeContext, offset);
		}

		/// <summary>
		/// A display of the queue: the scene's queue line, given the queue's points on each update.
		/// </summary>
		private class QueueDisplay : GraphicDisplayInstanceBase<ILinkPolyline>
		{
			public QueueDisplay(QueueShape model, IModelScene scene, ChangeKind changeContext, Vector3 offset) : base(model, scene, changeContext, offset)
			{
			}

			protected override ILinkPolyline CreateGraphic(IModelScene scene)
			{
				return scene.CreateQueue();
			}

			public override void UpdateGraphics(DisplayGroupKind reason, IModelScene scene, ChangeKind changeContext, Vector3 scale, IDisplayTransform transform, ObjectRunSpace runSpace, PlacementContext placement)
			{
				Graphic.SetVertices(GetVertices());
			}
		}

		/// <summary>
		/// How the waiting objects are placed: not turned, in a line along the queue, on the queue's
		/// points, on the points and turned to each point's direction, or attached to the parent.
		/// </summary>
		internal enum AlignmentType
		{
			None,
			Inline,
			Point,
			OrientedPoint,
			AttachedToParent,
		}

		private AlignmentType alignment;
		private bool noShift;
		private bool matchAnimationSpeed;
		private bool externallyVisible;

		/// <summary>
		/// The object this queue is attached to, when it is attached to one.
		/// </summary>
		public App.Facility.AttachedObjectType AttachedObject { get; set; }

		/// <summary>
		/// The alignment of the waiting objects on the queue.
		/// </summary>
		public AlignmentType GetAlignment()
		{
			return alignment;
		}

		public void SetAlignment(AlignmentType value)
		{
			alignment = value;
		}

		/// <summary>
		/// True when the waiting objects keep their places as others leave ("no shift").
		/// </summary>
		public bool GetNoShift()
		{
			return noShift;
		}

		public void SetNoShift(bool value)
		{
			noShift = value;
		}

		/// <summary>
		/// True when the objects move along the queue at the animation speed of the attached object.
		/// </summary>
		public bool GetMatchAnimationSpeed()
		{
			return matchAnimationSpeed;
		}

		public void SetMatchAnimationSpeed(bool value)
		{
			matchAnimationSpeed = value;
		}

		/// <summary>
		/// True when the queue line is shown in external views.
		/// </summary>
		public bool GetExternallyVisible()
		{
			return externallyVisible;
		}

		public void SetExternallyVisible(bool value)
		{
			externallyVisible = value;
		}

		public AlignmentType Alignment
		{
			get { return GetAlignment(); }
			set { SetAlignment(value); }
		}

		public bool NoShift
		{
			get { return GetNoShift(); }
			set { SetNoShift(value); }
		}

		public bool MatchAnimationSpeed
		{
			get { return GetMatchAnimationSpeed(); }
			set { SetMatchAnimationSpeed(value); }
		}

		/// <summary>
		/// True when the queue is attached to an object.
		/// </summary>
		public bool IsAttached
		{
			get { return AttachedObject != null; }
		}

		public bool QueueLineExternallyVisible
		{
			get { return GetExternallyVisible(); }
			set { SetExternallyVisible(value); }
		}
	}
}
