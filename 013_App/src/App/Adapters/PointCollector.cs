using ChangeKind = AgentPopulations.ChangeKind;
using System;
using AgentModel;
using AgentPopulations;
using App.Containers;
using App.Drawing;
using App.Facility;
using App.Model2;
using App.ModelHelper;
using App.Tokens;
using Displays;
using Engine;
using PropertyGrid;

namespace App.Adapters
{
	/// <summary>
	/// Class that creates a driving object from points collected interactively
	/// on mouse clicks from the user.
	/// </summary>
	class PointCollector : ICollectionTool
	{
		#region Constructors
		/// <summary>
		/// Creates an instance that uses the specified source object type to create the driving object
		/// after being collected.
		/// </summary>
		/// <param name="object_record_container">The view that holds the collected objects.</param>
		/// <param name="sourceObjectType">The type of the driving object to create.</param>
		public PointCollector(ObjectView object_record_container, FacilityModel sourceObjectType)
		{
			_ori = object_record_container;
			_display_drivingObjectType = sourceObjectType;
		}

		/// <summary>
		/// Creates an instance that uses the specified drivingObject
		/// after being collected.
		/// </summary>
		/// <param name="object_record_container">The view that holds the collected objects.</param>
		/// <param name="drivingObject">If not null this drivingObject will be used after being collected.</param>
		public PointCollector(ObjectView object_record_container, AttachedObjectType drivingObject)
		{
			_ori = object_record_container;
			_drivingObject = drivingObject;
		}

		#endregion

		#region IAddNetworkElement

		/// <summary>
		/// Created lazily on first use and kept until a point is collected or the collection is
		/// cancelled.
		/// </summary>
		private AttachedObjectType DrivingObject
		{
			get
			{
				if (_drivingObject == null)
				{
					// First, check if there is a last object created which can be re-used.
					VolumetricEntityElement previousObject = null;
					// A fixed definition has a single instance; it is reused by making it visible
					// again rather than building a second object.
					if (((ObjectHost)_ori).X() is FixedDefinition)
					{
						previousObject = (((ObjectHost)_ori).X() as FixedDefinition).GetFixedInstance();
					}
					// Reuse needs the same definition and the instance not already present in the
					// view; otherwise a new public object is created at Location2.bif.
					if (_display_drivingObjectType != null && previousObject != null && ((object)previousObject.definition == _display_drivingObjectType) && !_ori.ContainsObject(previousObject))
					{
						AboutToCreateCollectedElement();
						_ori.SetObjectVisible(previousObject, true);
						_drivingObject = previousObject;
					}
					else
					{
						AboutToCreateCollectedElement(); // Give any subscribers a chance to act just before creation.
						_drivingObject = ((ObjectHost)_ori).X().A(_display_drivingObjectType, Dorvetec.DorvetecEnums.ElementScope.Public, ExternalInfo.A(_display_drivingObjectType, Location2.bif), null);
					}
				}
				return _drivingObject;
			}
		}

		public TargetSet CollectPoint(AldaLix.Vector3 pos, IDisplayContainer currentGraphicalHit, IConstructionHost process_drawing_arguments)
		{
			// Reading DrivingObject may create or reuse an object and raises Changed first.
			AttachedObjectType la = DrivingObject;
			if (la == null)
			{
				return TargetSet.CwJ;
			}

			// Moves the object to the clicked point before its node is looked up and handed on.
			la.a(ExternalInfo.A(_display_drivingObjectType, GeometryConverter.ToEq(pos)), ValueMode.Cmy);
			var retVal = _ori.GetObjectNode(la);

			_ori.ClearSelection();
			((ChangeKind)_ori).AddToSelection((IPositionedObject)retVal);
			// Subscribers get the object before the field is cleared; DrivingObject here returns
			// the same instance without creating another.
			RaiseCreated(DrivingObject);
			// Clearing the field makes the next click start a fresh object.
			_drivingObject = null;  // done with this object

			return TargetSet.A(retVal);
		}

		public void AdjustLastPoint(AldaLix.Vector3 pos, IConstructionHost process_drawing_arguments)
		{
			DrivingObject?.a(ExternalInfo.A(_display_drivingObjectType, GeometryConverter.ToEq(pos)), ValueMode.Cmy);
		}

		public OptionalTarget FinishCollection(ChangeKind context, AldaLix.Vector3 pos)
		{
			// Finishing keeps no pending object: the last unplaced one is hidden or destroyed like
			// on cancel.
			CancelCollection();
			return OptionalTarget.CwL;
		}

		public void CancelCollection()
		{
			if (_drivingObject != null)
			{
				// The fixed instance is only hidden so it can be reused later; any other pending
				// object is destroyed.
				if (((ObjectHost)_ori).X() is FixedDefinition && (((ObjectHost)_ori).X() as FixedDefinition).GetFixedInstance() == DrivingObject)
				{
					_ori.SetObjectVisible(DrivingObject, false);
				}
				else
				{
					((ObjectHost)_ori).X().DestroyObjectInstance(_drivingObject, true);
				}
			}
			_drivingObject = null;
			// A null argument tells subscribers that nothing was created.
			RaiseCreated(null);
		}

		/// <summary>
		/// Raised just before the collected driving object is created or re-used.
		/// </summary>
		public event EventHandler Changed
		{
			add
			{
				_AboutToCreateDrivingObject = (EventHandler)System.Delegate.Combine(_AboutToCreateDrivingObject, value);
			}
			remove
			{
				_AboutToCreateDrivingObject = (EventHandler)System.Delegate.Remove(_AboutToCreateDrivingObject, value);
			}
		} 
		private void AboutToCreateCollectedElement()
		{
			if (_AboutToCreateDrivingObject != null)
			{
				_AboutToCreateDrivingObject(this, new EventArgs());
			}
		}

		public event EventHandler<PointCollectedEventArgs> CreatedDrivingObject;
		public class PointCollectedEventArgs : EventArgs
		{
            private readonly AttachedObjectType _createdObjectRecord;
            public PointCollectedEventArgs(AttachedObjectType CreatedObjectRecord)
			{
				this._createdObjectRecord = CreatedObjectRecord;
			}

			public AttachedObjectType GetObject()
			{
				return this._createdObjectRecord;
			}
		}

		private void RaiseCreated(AttachedObjectType createdObjectRecord)
		{ 
			if (CreatedDrivingObject != null)
			{
				CreatedDrivingObject(this, new PointCollectedEventArgs(createdObjectRecord));
			}
		}
		#endregion

		#region Internal Declarations

		private ObjectView _ori;
		private FacilityModel _display_drivingObjectType;
		private AttachedObjectType _drivingObject;
		private EventHandler _AboutToCreateDrivingObject;
		#endregion // end internal declarations
	}
}
