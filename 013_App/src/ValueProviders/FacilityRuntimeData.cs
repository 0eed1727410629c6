/*
 * Exposes a facility object's run-time state through the runtime-data interfaces: location,
 * enclosing facility, sizes, global network data, entities on its links and agents among its
 * active tokens. Each property reads the wrapped object at call time, so nothing is cached here.
 */
using System.Collections.Generic;
using GalteZa;
using Dorvetec.DorvetecEnums;
using AgentModel;
using AgentStatistics;
using App.Collections;
using App.Containers;
using App.Facility;
using App.FunctionBases;
using Engine;
using Dorvetec;

namespace ValueProviders
{
	class FacilityRuntimeData : ElementDataAdapter, IIntelligentObjectRuntimeData, IElementData
	{
		private readonly ObjectRunSpace facilityObject;

		public FacilityRuntimeData(ObjectRunSpace runSpace) : base(runSpace)
		{
			this.facilityObject = runSpace;
		}

		/// <summary>
		/// Hides the base GetElement with the typed object passed to the constructor.
		/// </summary>
		public new ObjectRunSpace GetElement()
		{
			return this.facilityObject;
		}

		public FacilityLocation Location
		{
			get
			{
				return (FacilityLocation)this.facilityObject.Location;
			}
			// Assigning a location uses the static assignment mode.
			set
			{
				this.facilityObject.SetLocation((Location2)value, ObjectRunSpace.LocationAssignmentMode.Static);
			}
		}

		/// <summary>
		/// Null when the object has no current facility run space.
		/// </summary>
		public IIntelligentObjectRuntimeData CurrentFacility
		{
			get
			{
				if (this.facilityObject.CurrentFacilityRunSpace != null)
				{
					return this.facilityObject.CurrentFacilityRunSpace.GetRuntimeData();
				}
				return null;
			}
		}

		public FacilitySize Size
		{
			get
			{
				// Builds a new FacilitySize on every read, from the maximum, minimum and nominal
				// sizes in that argument order.
				return new FacilitySize(this.facilityObject.GetMaximumSize(), this.facilityObject.GetMinimumSize(), this.facilityObject.GetNominalSize());
			}
		}

		public INetworkRuntimeData Global
		{
			get
			{
				if (this.facilityObject.GetHierarchicalDisplayName() == null)
				{
					return null;
				}
				return this.facilityObject.GetHierarchicalDisplayName().af();
			}
		}

		/// <summary>
		/// Lazy: walks each link's movement queue and yields only items whose edge type is
		/// LeadingEdge, skipping all other edge types. The finally disposes the queue enumerator
		/// even when the caller stops early, because disposing the iterator runs it.
		/// </summary>
		public IEnumerable<IEntityRuntimeData> EntitiesOnLinks
		{
			get
			{
				foreach (LinkRuntime link in this.facilityObject.GetLinks())
				{
					LinkedQueue<EdgeNode>.QueueEnumerator items = link.MovementItems().Enumerate();
					try
					{
						while (items.MoveNext())
						{
							QueueItem<EdgeNode> item = items.Current;
							if (item.E().GetEdgeType() != TravelerEdgeType.LeadingEdge)
							{
								continue;
							}
							yield return item.E().GetEntity().GetEntityRuntimeData();
						}
					}
					finally
					{
						items.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Expects every active token to be an Agent2, since the foreach casts each element to that
		/// type.
		/// </summary>
		public IEnumerable<IAgentRuntimeData> AgentsInFreespace
		{
			get
			{
				foreach (Agent2 agent in this.facilityObject.ActiveTokens)
				{
					yield return agent.ReleaseChildrenOnRun();
				}
			}
		}
	}
}
