using System;
using System.Collections.Generic;
using AgentPopulations;
using AgentStatistics;
using App.Drawing;
using App.Facility;
using App.ModelHelper;
using App.Tokens;
using Displays;
using PropertyGrid;
using ChangeKind = AgentPopulations.ChangeKind;

namespace AgentModel
{
	/// <summary>
	/// The graphic wrapper for an object placed in a facility view: it holds the object's looks
	/// (its symbol slots, one of which is current) and the symbols attached to the object, which
	/// move with it.
	/// </summary>
	internal class ChartSettings : IDisplayContainer, IPositionedObject, IGridObject, IBreakpointable, IXmlPersistable, IParentObjectListener, GalteZa.Graphics.IIntelligentObjectSymbolGraphics
	{
		private readonly AttachedObjectType element;
		private readonly ObjectView view;
		private readonly List<IStaticSymbol> looks = new List<IStaticSymbol>();
		private IStaticSymbol currentLook;
		private List<IDisplayContainer> attachedObjects;
		private int containersVersion;
		private bool showFlowShape;

		public ChartSettings(AttachedObjectType element, ObjectView view)
		{
			this.element = element;
			this.view = view;
		}

		/// <summary>The object this graphic shows.</summary>
		public AttachedObjectType GetObject()
		{
			return element;
		}

		/// <summary>The object under the name the link and node code uses.</summary>
		public AttachedObjectType GetElement()
		{
			return element;
		}

		/// <summary>The object under the name the command code uses.</summary>
		public AttachedObjectType ObjectInstance
		{
			get
			{
				return element;
			}
		}

		/// <summary>The object under its short name.</summary>
		public AttachedObjectType Cm()
		{
			return element;
		}

		/// <summary>The view the graphic belongs to.</summary>
		public ObjectView Context
		{
			get
			{
				return view;
			}
		}

		/// <summary>The graphic stands at its object's location.</summary>
		public AldaLix.Vector3 Position
		{
			get
			{
				return GeometryConverter.FromEqVector(element.Position);
			}
		}

		public string GetGridObjectInstanceName()
		{
			return element.GetGridObjectInstanceName();
		}

		#region Looks

		/// <summary>The object's looks (its symbol slots).</summary>
		public List<IStaticSymbol> Looks()
		{
			return looks;
		}

		/// <summary>The looks under their short name.</summary>
		public List<IStaticSymbol> Cs()
		{
			return looks;
		}

		public int LookCount()
		{
			return looks.Count;
		}

		/// <summary>The look count under its short name.</summary>
		public int Ct()
		{
			return LookCount();
		}

		/// <summary>The look shown now; null when no look is selected.</summary>
		public IStaticSymbol CurrentLook
		{
			get
			{
				return currentLook;
			}
		}

		/// <summary>
		/// The index of the current look among the looks; -1 when no look is selected.
		/// </summary>
		public int CurrentSymbolIndex
		{
			get
			{
				return looks.IndexOf(currentLook);
			}
		}

		/// <summary>
		/// Makes the look at <paramref name="index"/> current; an index outside the looks (as -1,
		/// the index of no current look) leaves no look selected. The view is told the graphic changed.
		/// </summary>
		public void SelectLook(int index)
		{
			currentLook = index >= 0 && index < looks.Count ? looks[index] : null;
			((ChangeKind)view).NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
		}

		/// <summary>Selecting a look under its short name.</summary>
		public void D(int index)
		{
			SelectLook(index);
		}

		#endregion Looks

		#region Flow shape

		public bool GetShowFlowShape()
		{
			return showFlowShape;
		}

		/// <summary>Sets whether the flow shape is shown (the value GetShowFlowShape reads).</summary>
		public void I(bool value)
		{
			showFlowShape = value;
			((ChangeKind)view).NotifyChanged(this, ChangeKind.ObjectChangeKind.Updated, true);
		}

		#endregion Flow shape

		#region Attached symbols

		/// <summary>The symbols attached to the object; null until the first one is attached.</summary>
		public List<IDisplayContainer> AttachedObjects
		{
			get
			{
				return attachedObjects;
			}
		}

		/// <summary>The attached symbols under the name the displays use for their child containers.</summary>
		public List<IDisplayContainer> AttachedContainers
		{
			get
			{
				return attachedObjects;
			}
		}

		/// <summary>
		/// A number that changes each time a symbol is attached or detached, so displays compare
		/// their children with the attached symbols only after a change.
		/// </summary>
		public int GetContainersVersion()
		{
			return containersVersion;
		}

		public void AddAttached(IDisplayContainer item)
		{
			if (attachedObjects == null)
				attachedObjects = new List<IDisplayContainer>();
			attachedObjects.Add(item);
			containersVersion++;
		}

		public void RemoveAttached(IDisplayContainer item)
		{
			if (attachedObjects != null && attachedObjects.Remove(item))
				containersVersion++;
		}

		/// <summary>
		/// Runs <paramref name="action"/> on each attached symbol. It runs over a copy, so the action
		/// may attach or detach symbols.
		/// </summary>
		public void ForEachAttached(Action<IDisplayContainer> action)
		{
			if (attachedObjects == null)
				return;
			foreach (IDisplayContainer attached in attachedObjects.ToArray())
				action(attached);
		}

		#endregion Attached symbols
	}
}
