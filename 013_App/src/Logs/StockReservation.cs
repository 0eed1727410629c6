using AddInContexts;
using AddInRegistry;
using AgentModel;
using AgentStatistics;
using App.Diagnostics;
using App.Facility;
using App.Inventory;
using App.ModelHelper;
using App.Support2;
using App.Tokens;
using System;

namespace Logs
{
	/// <summary>
	/// Represents the reservation of a part of the stock of consumable material.
	/// </summary>
	/// <remarks>The as such processed material can be broken down into different levels:
	/// a) the stock of consumable material
	/// b) a specific lot of consumable material that is part of the stock
	/// c) a certain amount of the consumable material from the perspective of the active entity of a path transfer
	///  c-1) the part of the consumable material that is currently transferred from the transferor
	///  entity to the active entity
	///  c-2) the part of the consumable material that is currently not transferred, i.e. either is located in the
	///  transferor upstream queue or in any of the downstream queues of the transferor</remarks>
	internal sealed class StockReservation
	{
		/// <summary>
		/// A unique ID of this reservation.
		/// </summary>
		private int id;

		/// <summary>
		/// The Bill of materials group for the required material (if any).
		/// </summary>
		private BillOfMaterialsGroupRunSpace billOfMaterialsGroup;

		/// <summary>
		/// The Bill of materials for the required material (if any).
		/// </summary>
		private BillOfMaterialsRunSpace billOfMaterials;

		/// <summary>
		/// The amount that is currently reserved.
		/// </summary>
		private double quantity;

		/// <summary>
		/// The simulation run.
		/// </summary>
		private readonly SimulationRun run;

		/// <summary>
		/// The ID of the type of what shall be processed (e.g. item type).
		/// </summary>
		private string reference = string.Empty;

		/// <summary>
		/// A note attached to this reservation.
		/// </summary>
		private string note = string.Empty;

		/// <summary>
		/// The transferor that holds in its stock a certain amount of the append material.
		/// </summary>
		private StockBuffer stockBuffer;

		/// <summary>
		/// The active entity that requested the append material, e.g. the queue feeding a pathtransfer.
		/// </summary>
		private ObjectRunSpace target;

		/// <summary>
		/// A handler, called when the object at <see cref="target"/> exited or is about to exit, e.g. the queue feeding a pathtransfer. Prevents memory leaks.
		/// </summary>
		private readonly EventHandler targetExitedHandler;

		/// <summary>
		/// Represents the association between this instance and a consumable material that is currently in a transferor.
		/// </summary>
		private ReservationRequest entry;

		/// <summary>
		/// A delayed event that is initiated if the instance is still not fulfilled after a certain time.
		/// </summary>
		private ScheduledItem timeoutItem;

		/// <summary>
		/// A delegate that represents the execution of <see cref="timeoutItem"/>, so we can unsubscribe and subscribe.
		/// </summary>
		private readonly BreakpointHandler timeoutHandler;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="run">The simulation run.</param>
		internal StockReservation(SimulationRun run)
		{
			this.run = run;
			// The delegates are created once and kept, so the same object can be removed again
			// later; a fresh method group conversion would not match the one that was added.
			targetExitedHandler = OnTargetExited;
			timeoutHandler = OnTimeout;
		}

		/// <summary>
		/// Sets the fields and properties to the given state.
		/// </summary>
		internal void Start(StockBuffer stockBuffer, TokenRunSpace tokenRunSpace, ObjectRunSpace target, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, BillOfMaterialsRunSpace billOfMaterialsRunSpace, string reference, string note, double quantity, double timeout)
		{
			// The stock buffer is set first because Product and Details, read in the trace message
			// below, depend on it.
			this.stockBuffer = stockBuffer;

			SetId(run.GetStateIdSequence().Next());

			// SetTarget also subscribes the exit handler, so a target that leaves releases this
			// reservation even if it is never consumed.
			SetTarget(target);

			BillOfMaterialsGroup = billOfMaterialsGroupRunSpace;
			BillOfMaterials = billOfMaterialsRunSpace;

			SetReference(reference);
			SetNote(note);

			SetQuantity(quantity);

			// A token decides tracing when one is given; otherwise the run-wide flag is used.
			if (((tokenRunSpace != null) && tokenRunSpace.TraceFlag) || ((tokenRunSpace == null) && run.TraceFlag))
			{
				var message = string.Format(ResourceStrings.arZ(), GetTarget().HierarchicalName, GetId(), quantity, (Product?.HierarchicalName) ?? "<none>", (!string.IsNullOrEmpty(GetNote())) ? GetNote() : "<unspecified>", (Details?.HierarchicalName) ?? "<none>", (!string.IsNullOrEmpty(GetReference())) ? GetReference() : "<unspecified>", (BillOfMaterials?.HierarchicalName) ?? "<none>", (BillOfMaterialsGroup?.HierarchicalName) ?? "<none>");
				run.traceMethod(tokenRunSpace, ExperimentPhase.Member0, message);
			}

			// The request is built after the target, bills of materials, reference and note are
			// set, because it takes their current values.
			entry = new ReservationRequest(GetTarget(), this.stockBuffer, BillOfMaterialsGroup, BillOfMaterials, GetReference(), GetNote());

			// The reservation is registered with the buffer before the reserved amount is added,
			// and is removed again in Consume once the quantity reaches zero.
			this.stockBuffer.AddProductionRecord(this);
			this.stockBuffer.AddComponentStock(entry, GetQuantity(), true);

			// An infinite timeout means no timeout item is scheduled at all, so the reservation
			// lasts until it is consumed or its target exits.
			if (!double.IsPositiveInfinity(timeout))
			{
				timeoutItem = run.GetModelRecord().A();
				timeoutItem.Handler(timeoutHandler);

				var simulatedTimeKeeper = run.GetRunClock();
				// A timeout no larger than double.Epsilon, including zero or a negative value, is
				// not given a due time but handed to the clock by a different call.
				if (timeout > double.Epsilon)
				{
					// The due time is the current simulated time plus the timeout, for example 120
					// + 30 gives 150.
					timeoutItem.DueTime(simulatedTimeKeeper.d() + timeout);
					simulatedTimeKeeper.Schedule(timeoutItem);
				}
				else
					simulatedTimeKeeper.ScheduleNow(timeoutItem);
			}
		}

		#region Properties

		/// <summary>
		/// <see cref="id"/>
		/// </summary>
		public int GetId()
		{
			return id;
		}

		/// <summary>
		/// <see cref="id"/>
		/// </summary>
		private void SetId(int value)
		{
			id = value;
		}

		/// <summary>
		/// Returns the identification key of this reservation.
		/// </summary>
		public string BuildKey()
		{
			return $"StockReservation.{GetId()}";
		}

		/// <summary>
		/// <see cref="target"/>
		/// </summary>
		public ObjectRunSpace GetTarget()
		{
			return target;
		}

		/// <summary>
		/// <see cref="target"/>
		/// </summary>
		private void SetTarget(ObjectRunSpace value)
		{
			// Skipping an unchanged value avoids removing and adding the same handler; the old
			// target is unsubscribed before the new one is subscribed, so only one target ever
			// holds the handler.
			if (value != target)
			{
				(target as Agent2)?.RemoveInitializedHandler(targetExitedHandler);
				target = value;
				(target as Agent2)?.AddInitializedHandler(targetExitedHandler);
			}
		}

		/// <summary>
		/// <see cref="stockBuffer"/>
		/// </summary>
		public InventoryElementRunSpace Product
		{
			get { return stockBuffer?.MaterialRunSpace; }
		}

		/// <summary>
		/// <see cref="stockBuffer"/>
		/// </summary>
		public BreakpointRunSpace Details
		{
			get { return stockBuffer?.StockRunSpace; }
		}

		/// <summary>
		/// <see cref="billOfMaterialsGroup"/>
		/// </summary>
		public BillOfMaterialsGroupRunSpace BillOfMaterialsGroup
		{
			get { return billOfMaterialsGroup; }
			private set { billOfMaterialsGroup = value; }
		}

		/// <summary>
		/// <see cref="billOfMaterials"/>
		/// </summary>
		public BillOfMaterialsRunSpace BillOfMaterials
		{
			get { return billOfMaterials; }
			private set { billOfMaterials = value; }
		}

		/// <summary>
		/// <see cref="reference"/>
		/// </summary>
		public string GetReference()
		{
			return reference;
		}

		/// <summary>
		/// <see cref="reference"/>
		/// </summary>
		private void SetReference(string value)
		{
			reference = value;
		}

		/// <summary>
		/// <see cref="note"/>
		/// </summary>
		public string GetNote()
		{
			return note;
		}

		/// <summary>
		/// <see cref="note"/>
		/// </summary>
		private void SetNote(string value)
		{
			note = value;
		}

		/// <summary>
		/// <see cref="entry"/>
		/// </summary>
		public ReservationRequest GetEntry()
		{
			return entry;
		}

		/// <summary>
		/// <see cref="quantity"/>
		/// </summary>
		public double GetQuantity()
		{
			return quantity;
		}

		/// <summary>
		/// <see cref="quantity"/>
		/// </summary>
		internal void SetQuantity(double value)
		{
			quantity = value;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Takes away part of this consumable material that is now processed by the active entity.
		/// </summary>
		/// <param name="amount">The amount to take away.</param>
		/// <param name="tokenRunSpace">[Internal framework argument]</param>
		/// <returns>The amount that was taken away. This may be less than requested.</returns>
		internal double Consume(double amount, TokenRunSpace tokenRunSpace = null)
		{
			// Zero or negative amounts take nothing and leave the buffer untouched.
			if (amount <= 0.0)
				return 0.0;

			// The amount taken is capped at what is still reserved, for example 5 requested of 3
			// reserved takes 3.
			var amountToTakeAway = Math.Min(GetQuantity(), amount);

			if (((tokenRunSpace != null) && tokenRunSpace.TraceFlag) || ((tokenRunSpace == null) && run.TraceFlag))
			{
				var message = string.Format(ResourceStrings.ary(), GetId(), GetTarget().HierarchicalName, amountToTakeAway, (Product?.HierarchicalName) ?? "<none>", (!string.IsNullOrEmpty(GetNote())) ? GetNote() : "<unspecified>", (Details?.HierarchicalName) ?? "<none>", (!string.IsNullOrEmpty(GetReference())) ? GetReference() : "<unspecified>", (BillOfMaterials?.HierarchicalName) ?? "<none>", (BillOfMaterialsGroup?.HierarchicalName) ?? "<none>");
				run.traceMethod(tokenRunSpace, ExperimentPhase.Member0, message);
			}

			// Snaps the remainder with a tolerance of 1e-08, so float error such as 1e-12 left
			// over counts as exactly zero for the check below.
			SetQuantity(FloatComparer.A(GetQuantity() - amountToTakeAway, 1e-08));

			// The buffer gets the negative of the amount taken; this call passes false, where
			// ConsumeWithoutNotify passes true.
			stockBuffer.AddComponentStock(entry, -amountToTakeAway, false);
			// Once nothing is left, the reservation leaves the buffer and goes back to the pool,
			// so the caller must not use it after this.
			if (GetQuantity() == 0.0)
			{
				stockBuffer.RemoveProductionRecord(this);
				run.GetStockReservationPool().Return(this);
			}

			return amountToTakeAway;
		}

		/// <summary>
		/// Takes away part of this consumable material that is still located in a downstream queue of the transferor.
		/// </summary>
		/// <param name="amount">The amount to take away.</param>
		/// <param name="tokenRunSpace">[Internal framework argument]</param>
		/// <returns>The amount that was taken away. This may be less than requested.</returns>
		internal double ConsumeWithoutNotify(double amount, TokenRunSpace tokenRunSpace = null)
		{
			if (amount <= 0.0)
				return 0.0;

			var amountToTakeAway = Math.Min(GetQuantity(), amount);

			if (((tokenRunSpace != null) && tokenRunSpace.TraceFlag) || ((tokenRunSpace == null) && run.TraceFlag))
			{
				var message = string.Format(ResourceStrings.arY(), GetId(), GetTarget().HierarchicalName, amountToTakeAway, (Product?.HierarchicalName) ?? "<none>", (!string.IsNullOrEmpty(GetNote())) ? GetNote() : "<unspecified>", (Details?.HierarchicalName) ?? "<none>", (!string.IsNullOrEmpty(GetReference())) ? GetReference() : "<unspecified>", (BillOfMaterials?.HierarchicalName) ?? "<none>", (BillOfMaterialsGroup?.HierarchicalName) ?? "<none>");
				run.traceMethod(tokenRunSpace, ExperimentPhase.Member0, message);
			}

			SetQuantity(FloatComparer.A(GetQuantity() - amountToTakeAway, 1e-08));

			// Same as Consume except for the true flag passed to the buffer.
			stockBuffer.AddComponentStock(entry, -amountToTakeAway, true);
			if (GetQuantity() == 0.0)
			{
				stockBuffer.RemoveProductionRecord(this);
				run.GetStockReservationPool().Return(this);
			}

			return amountToTakeAway;
		}

		/// <summary>
		/// Called when this instance became invalid. Frees up the fields and properties holding objects.
		/// </summary>
		internal void Dispose()
		{
			// The pending timeout is taken off the clock and its item handed back, so it cannot
			// fire on a pooled or reused reservation.
			if (timeoutItem != null)
			{
				run.GetRunClock().F(timeoutItem);
				run.GetModelRecord().A(timeoutItem);
				timeoutItem = null;
			}

			// The stock buffer is cleared before the target, which only affects Product and
			// Details; neither is read during unsubscription.
			stockBuffer = null;

			SetTarget(null); //also unsubscribes
			BillOfMaterialsGroup = null;
			BillOfMaterials = null;

			// The quantity, reference and note are not cleared here; Start overwrites them on the
			// next rent.
			entry = default;
		}

		/// <summary>
		/// Returns a string representation of this object.
		/// </summary>
		/// <returns>A string representation of this object.</returns>
		public override string ToString()
		{
			return string.Format(ResourceStrings.sX(), GetId(), GetTarget()?.HierarchicalName ?? "<none>", Product?.HierarchicalName ?? "<none>", Details?.HierarchicalName ?? "<none>", BillOfMaterialsGroup?.HierarchicalName ?? "<none>", BillOfMaterials?.HierarchicalName ?? "<none>", (!string.IsNullOrEmpty(GetReference())) ? GetReference() : "<unspecified>", (!string.IsNullOrEmpty(GetNote())) ? GetNote() : "<unspecified>", GetQuantity());
		}

		/// <summary>
		/// Called when the object our reservation refers to, exited. Then we also exit.
		/// </summary>
		/// <param name="sender">The sender of this event.</param>
		/// <param name="e">The event arguments.</param>
		private void OnTargetExited(object sender, EventArgs e)
		{
			// No trace token run space available.
			ConsumeWithoutNotify(double.PositiveInfinity);
		}

		/// <summary>
		/// Called when the delayed event is executed, to prevent the stock reservation from staying in the system. Then we also exit.
		/// </summary>
		/// <param name="item">The delayed event.</param>
		private void OnTimeout(ScheduledItem item)
		{
			// Cleared first because the item has already fired, so Dispose, reached through the
			// pool when the quantity hits zero, does not remove it from the clock again.
			timeoutItem = null;

			// No trace token run space available.
			ConsumeWithoutNotify(double.PositiveInfinity);
		}

		#endregion
	}
}
