/*
 * Keeps a set of multicast handler fields for change notices on the facility model, with a pair of
 * public methods for each field that attach or detach a handler. Every attach and detach builds a
 * new delegate with Delegate.Combine or Delegate.Remove and publishes it through an
 * Interlocked.CompareExchange retry loop, so callers on different threads do not lose each other's
 * updates. Overloads that share a name pick their field by the handler's event-argument type.
 * Internal Raise methods invoke a field with this model as sender. PlaceNeighbours rescales and
 * moves an element's children before raising its own notices.
 */
namespace App.Facility
{
	internal partial class FacilityModel : global::App.Elements.ElementDefinitionBase, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, System.Collections.Generic.IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, System.Collections.Generic.IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, System.Collections.Generic.IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery
	{
		/// <summary>
		/// Each handler field stays null until a handler is attached, and goes back to null once
		/// its last handler is detached; the Raise methods below test for null before invoking. The
		/// methods below write these fields only through the compare-and-swap loops, never by plain
		/// assignment.
		/// </summary>
		private System.EventHandler<ChangeArgs> LinkAdded;

		private System.EventHandler<ChangeArgs> LinkRemoved;

		private System.EventHandler<ChangeArgs> LinkChanged;

		private System.EventHandler<ObjectPairEventArgs> ElementConnected;

		private System.EventHandler<ObjectSettingEventArgs> ElementMoving;

		private System.EventHandler<ObjectSettingEventArgs> ElementMoved;

		private System.EventHandler<ObjectValueEventArgs> ElementRotated;

		private System.EventHandler<ObjectTextEventArgs> ElementRenamed;

		private System.EventHandler<ObjectOnlyEventArgs> ElementRemoving;

		/// <summary>
		/// Reached by AddStateChanged and RemoveStateChanged, and through them by the availability
		/// pair further down.
		/// </summary>
		private System.EventHandler<ChangeArgs> ElementRemoved2;

		private System.EventHandler<ExpressionEventArgs> NodeAdded;

		private System.EventHandler<ExpressionEventArgs> NodeRemoved;

		private System.EventHandler<ExpressionEventArgs> NodeMoved;

		private System.EventHandler<ExpressionEventArgs> NodeRefreshed;

		/// <summary>
		/// This field and the next one both carry a node together with a link when raised, through
		/// RaiseNodeConnected and RaiseNodeDisconnected.
		/// </summary>
		private System.EventHandler<ElementPairEventArgs> nodeConnectedHandler;

		private System.EventHandler<ElementPairEventArgs> nodeDisconnectedHandler;

		private System.EventHandler<ObjectFlagEventArgs> snapshotTakenHandler;

		private System.EventHandler<ChangeArgs> routeChangedHandler;

		private System.EventHandler<ChangeArgs> statusChangedHandler;

		/// <summary>
		/// Unlike the other fields this is a plain Action taking only the element, so its handlers
		/// receive no sender and no argument object.
		/// </summary>
		private System.Action<global::App.Facility.AttachedObjectType> areaChangedHandler;

		/// <summary>
		/// Raised by RaiseLabelChanged together with an integer index.
		/// </summary>
		private System.EventHandler<ObjectIndexEventArgs> labelChangedHandler;

		/// <summary>
		/// Attaches handler to LinkAdded. The loop reads the field, builds a combined delegate, and
		/// CompareExchange stores it only if the field still holds the value that was read.
		/// CompareExchange returns what the field held, so a mismatch means another thread changed
		/// the field in between, and the loop retries with that newer value. Without the retry a
		/// concurrent attach could be overwritten and lost. Attaching the same handler twice makes
		/// it run twice per raise.
		/// </summary>
		public void AddModifiedHandler(System.EventHandler<ChangeArgs> handler)
		{
			System.EventHandler<ChangeArgs> current = this.LinkAdded;
			System.EventHandler<ChangeArgs> previous;
			do
			{
				previous = current;
				// When previous is null, Combine returns handler itself. When handler is null it
				// returns previous, so the field stays as it was and the exchange succeeds on the
				// first pass.
				System.EventHandler<ChangeArgs> updated = (System.EventHandler<ChangeArgs>)global::System.Delegate.Combine(previous, handler);
				// The casts through object in the loop test compare references, which is what
				// CompareExchange itself uses to decide whether it stored the value.
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ChangeArgs>>(ref this.LinkAdded, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from LinkAdded with the same retry loop. Delegate.Remove drops the last
		/// occurrence of handler from the invocation list, so a handler attached twice must be
		/// detached twice. Removing a handler that is not attached leaves the list unchanged, and
		/// removing the only handler leaves the field null.
		/// </summary>
		public void RemoveModifiedHandler(System.EventHandler<ChangeArgs> handler)
		{
			System.EventHandler<ChangeArgs> current = this.LinkAdded;
			System.EventHandler<ChangeArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ChangeArgs> updated = (System.EventHandler<ChangeArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ChangeArgs>>(ref this.LinkAdded, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Attaches to LinkRemoved. The ExpressionEventArgs overload of the same name, further
		/// down, uses NodeRefreshed instead, so the argument type decides which list a handler
		/// joins.
		/// </summary>
		public void AddRefreshedHandler(System.EventHandler<ChangeArgs> handler)
		{
			System.EventHandler<ChangeArgs> current = this.LinkRemoved;
			System.EventHandler<ChangeArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ChangeArgs> updated = (System.EventHandler<ChangeArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ChangeArgs>>(ref this.LinkRemoved, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from LinkRemoved. Only the ChangeArgs argument type keeps this apart from the
		/// NodeRefreshed overload.
		/// </summary>
		public void RemoveRefreshedHandler(System.EventHandler<ChangeArgs> handler)
		{
			System.EventHandler<ChangeArgs> current = this.LinkRemoved;
			System.EventHandler<ChangeArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ChangeArgs> updated = (System.EventHandler<ChangeArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ChangeArgs>>(ref this.LinkRemoved, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Attaches to LinkChanged through the same compare-and-swap loop; the Reset pair is the
		/// only one that reaches this field.
		/// </summary>
		public void AddResetHandler(System.EventHandler<ChangeArgs> handler)
		{
			System.EventHandler<ChangeArgs> current = this.LinkChanged;
			System.EventHandler<ChangeArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ChangeArgs> updated = (System.EventHandler<ChangeArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ChangeArgs>>(ref this.LinkChanged, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Removes one occurrence of handler from LinkChanged. Detaching must pass a delegate equal
		/// to the one attached, meaning the same target and method.
		/// </summary>
		public void RemoveResetHandler(System.EventHandler<ChangeArgs> handler)
		{
			System.EventHandler<ChangeArgs> current = this.LinkChanged;
			System.EventHandler<ChangeArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ChangeArgs> updated = (System.EventHandler<ChangeArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ChangeArgs>>(ref this.LinkChanged, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Each AddChangedHandler overload targets a different field, chosen by the handler's
		/// event-argument type. ObjectPairEventArgs goes to ElementConnected here. ObjectSetting,
		/// ObjectValue, ObjectText, ObjectOnly, Expression, ElementPair, ObjectFlag and ObjectIndex
		/// arguments go to their own fields below. A lambda whose parameter types are not written
		/// may match more than one overload, so typed parameters or a method group keep the choice
		/// clear.
		/// </summary>
		public void AddChangedHandler(System.EventHandler<ObjectPairEventArgs> handler)
		{
			System.EventHandler<ObjectPairEventArgs> current = this.ElementConnected;
			System.EventHandler<ObjectPairEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectPairEventArgs> updated = (System.EventHandler<ObjectPairEventArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectPairEventArgs>>(ref this.ElementConnected, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from ElementConnected; the matching RemoveChangedHandler overload is chosen the
		/// same way as the add.
		/// </summary>
		public void RemoveChangedHandler(System.EventHandler<ObjectPairEventArgs> handler)
		{
			System.EventHandler<ObjectPairEventArgs> current = this.ElementConnected;
			System.EventHandler<ObjectPairEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectPairEventArgs> updated = (System.EventHandler<ObjectPairEventArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectPairEventArgs>>(ref this.ElementConnected, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// ObjectSettingEventArgs handlers attached here go to ElementMoving. AddConnectorRemoved
		/// with the same argument type goes to ElementMoved instead, so between those two the
		/// method name, not the argument type, decides the list.
		/// </summary>
		public void AddChangedHandler(System.EventHandler<ObjectSettingEventArgs> handler)
		{
			System.EventHandler<ObjectSettingEventArgs> current = this.ElementMoving;
			System.EventHandler<ObjectSettingEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectSettingEventArgs> updated = (System.EventHandler<ObjectSettingEventArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectSettingEventArgs>>(ref this.ElementMoving, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from ElementMoving only; a handler attached through AddConnectorRemoved with
		/// this argument type stays on ElementMoved.
		/// </summary>
		public void RemoveChangedHandler(System.EventHandler<ObjectSettingEventArgs> handler)
		{
			System.EventHandler<ObjectSettingEventArgs> current = this.ElementMoving;
			System.EventHandler<ObjectSettingEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectSettingEventArgs> updated = (System.EventHandler<ObjectSettingEventArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectSettingEventArgs>>(ref this.ElementMoving, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Feeds ElementMoved. The three AddConnectorRemoved overloads target ElementMoved,
		/// NodeRemoved and nodeDisconnectedHandler, according to argument type.
		/// </summary>
		public void AddConnectorRemoved(System.EventHandler<ObjectSettingEventArgs> handler)
		{
			System.EventHandler<ObjectSettingEventArgs> current = this.ElementMoved;
			System.EventHandler<ObjectSettingEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectSettingEventArgs> updated = (System.EventHandler<ObjectSettingEventArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectSettingEventArgs>>(ref this.ElementMoved, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Removes from ElementMoved with the same last-occurrence rule as the other detach
		/// methods.
		/// </summary>
		public void RemoveConnectorRemoved(System.EventHandler<ObjectSettingEventArgs> handler)
		{
			System.EventHandler<ObjectSettingEventArgs> current = this.ElementMoved;
			System.EventHandler<ObjectSettingEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectSettingEventArgs> updated = (System.EventHandler<ObjectSettingEventArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectSettingEventArgs>>(ref this.ElementMoved, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Attaches to ElementRotated, the only field whose handlers take ObjectValueEventArgs.
		/// </summary>
		public void AddChangedHandler(System.EventHandler<ObjectValueEventArgs> handler)
		{
			System.EventHandler<ObjectValueEventArgs> current = this.ElementRotated;
			System.EventHandler<ObjectValueEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectValueEventArgs> updated = (System.EventHandler<ObjectValueEventArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectValueEventArgs>>(ref this.ElementRotated, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from ElementRotated; a handler never attached leaves the field unchanged.
		/// </summary>
		public void RemoveChangedHandler(System.EventHandler<ObjectValueEventArgs> handler)
		{
			System.EventHandler<ObjectValueEventArgs> current = this.ElementRotated;
			System.EventHandler<ObjectValueEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectValueEventArgs> updated = (System.EventHandler<ObjectValueEventArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectValueEventArgs>>(ref this.ElementRotated, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Attaches to ElementRenamed, the only field whose handlers take ObjectTextEventArgs.
		/// </summary>
		public void AddChangedHandler(System.EventHandler<ObjectTextEventArgs> handler)
		{
			System.EventHandler<ObjectTextEventArgs> current = this.ElementRenamed;
			System.EventHandler<ObjectTextEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectTextEventArgs> updated = (System.EventHandler<ObjectTextEventArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectTextEventArgs>>(ref this.ElementRenamed, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from ElementRenamed with the same retry loop.
		/// </summary>
		public void RemoveChangedHandler(System.EventHandler<ObjectTextEventArgs> handler)
		{
			System.EventHandler<ObjectTextEventArgs> current = this.ElementRenamed;
			System.EventHandler<ObjectTextEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectTextEventArgs> updated = (System.EventHandler<ObjectTextEventArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectTextEventArgs>>(ref this.ElementRenamed, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Attaches to ElementRemoving, the only field whose handlers take ObjectOnlyEventArgs.
		/// </summary>
		public void AddChangedHandler(System.EventHandler<ObjectOnlyEventArgs> handler)
		{
			System.EventHandler<ObjectOnlyEventArgs> current = this.ElementRemoving;
			System.EventHandler<ObjectOnlyEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectOnlyEventArgs> updated = (System.EventHandler<ObjectOnlyEventArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectOnlyEventArgs>>(ref this.ElementRemoving, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from ElementRemoving; once the last handler goes, the field is null again.
		/// </summary>
		public void RemoveChangedHandler(System.EventHandler<ObjectOnlyEventArgs> handler)
		{
			System.EventHandler<ObjectOnlyEventArgs> current = this.ElementRemoving;
			System.EventHandler<ObjectOnlyEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectOnlyEventArgs> updated = (System.EventHandler<ObjectOnlyEventArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectOnlyEventArgs>>(ref this.ElementRemoving, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Attaches to ElementRemoved2. AddAvailabilityChangedHandler also reaches this list by
		/// forwarding here, so a handler added under either name can be removed under either name.
		/// </summary>
		public void AddStateChanged(System.EventHandler<ChangeArgs> handler)
		{
			System.EventHandler<ChangeArgs> current = this.ElementRemoved2;
			System.EventHandler<ChangeArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ChangeArgs> updated = (System.EventHandler<ChangeArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ChangeArgs>>(ref this.ElementRemoved2, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from ElementRemoved2, the list shared with the availability pair.
		/// </summary>
		public void RemoveStateChanged(System.EventHandler<ChangeArgs> handler)
		{
			System.EventHandler<ChangeArgs> current = this.ElementRemoved2;
			System.EventHandler<ChangeArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ChangeArgs> updated = (System.EventHandler<ChangeArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ChangeArgs>>(ref this.ElementRemoved2, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>ElementRemoved2 is raised when an object's definition becomes resolvable or stops being so.</summary>
		public void AddAvailabilityChangedHandler(System.EventHandler<ChangeArgs> handler) => AddStateChanged(handler);

		/// <summary>
		/// Forwards to RemoveStateChanged, so it detaches from the same ElementRemoved2 list that
		/// the availability add method fills.
		/// </summary>
		public void RemoveAvailabilityChangedHandler(System.EventHandler<ChangeArgs> handler) => RemoveStateChanged(handler);

		/// <summary>
		/// Attaches to NodeAdded. This is the ExpressionEventArgs overload, one of four Expression
		/// lists, the others being NodeRemoved, NodeMoved and NodeRefreshed.
		/// </summary>
		public void AddChangedHandler(System.EventHandler<ExpressionEventArgs> handler)
		{
			System.EventHandler<ExpressionEventArgs> current = this.NodeAdded;
			System.EventHandler<ExpressionEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ExpressionEventArgs> updated = (System.EventHandler<ExpressionEventArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ExpressionEventArgs>>(ref this.NodeAdded, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from NodeAdded only; the other three Expression lists are untouched.
		/// </summary>
		public void RemoveChangedHandler(System.EventHandler<ExpressionEventArgs> handler)
		{
			System.EventHandler<ExpressionEventArgs> current = this.NodeAdded;
			System.EventHandler<ExpressionEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ExpressionEventArgs> updated = (System.EventHandler<ExpressionEventArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ExpressionEventArgs>>(ref this.NodeAdded, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Attaches to NodeRemoved through the ExpressionEventArgs overload of AddConnectorRemoved.
		/// </summary>
		public void AddConnectorRemoved(System.EventHandler<ExpressionEventArgs> handler)
		{
			System.EventHandler<ExpressionEventArgs> current = this.NodeRemoved;
			System.EventHandler<ExpressionEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ExpressionEventArgs> updated = (System.EventHandler<ExpressionEventArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ExpressionEventArgs>>(ref this.NodeRemoved, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from NodeRemoved.
		/// </summary>
		public void RemoveConnectorRemoved(System.EventHandler<ExpressionEventArgs> handler)
		{
			System.EventHandler<ExpressionEventArgs> current = this.NodeRemoved;
			System.EventHandler<ExpressionEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ExpressionEventArgs> updated = (System.EventHandler<ExpressionEventArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ExpressionEventArgs>>(ref this.NodeRemoved, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// ExpressionEventArgs handlers attached here go to NodeMoved, whereas the ChangeArgs
		/// overload of the same name feeds LinkAdded.
		/// </summary>
		public void AddModifiedHandler(System.EventHandler<ExpressionEventArgs> handler)
		{
			System.EventHandler<ExpressionEventArgs> current = this.NodeMoved;
			System.EventHandler<ExpressionEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ExpressionEventArgs> updated = (System.EventHandler<ExpressionEventArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ExpressionEventArgs>>(ref this.NodeMoved, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from NodeMoved; the ChangeArgs overload of the same name works on LinkAdded
		/// instead.
		/// </summary>
		public void RemoveModifiedHandler(System.EventHandler<ExpressionEventArgs> handler)
		{
			System.EventHandler<ExpressionEventArgs> current = this.NodeMoved;
			System.EventHandler<ExpressionEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ExpressionEventArgs> updated = (System.EventHandler<ExpressionEventArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ExpressionEventArgs>>(ref this.NodeMoved, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Attaches to NodeRefreshed, the Expression counterpart of the LinkRemoved pair above.
		/// </summary>
		public void AddRefreshedHandler(System.EventHandler<ExpressionEventArgs> handler)
		{
			System.EventHandler<ExpressionEventArgs> current = this.NodeRefreshed;
			System.EventHandler<ExpressionEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ExpressionEventArgs> updated = (System.EventHandler<ExpressionEventArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ExpressionEventArgs>>(ref this.NodeRefreshed, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from NodeRefreshed.
		/// </summary>
		public void RemoveRefreshedHandler(System.EventHandler<ExpressionEventArgs> handler)
		{
			System.EventHandler<ExpressionEventArgs> current = this.NodeRefreshed;
			System.EventHandler<ExpressionEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ExpressionEventArgs> updated = (System.EventHandler<ExpressionEventArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ExpressionEventArgs>>(ref this.NodeRefreshed, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Attaches to nodeConnectedHandler, which RaiseNodeConnected invokes.
		/// </summary>
		public void AddChangedHandler(System.EventHandler<ElementPairEventArgs> handler)
		{
			System.EventHandler<ElementPairEventArgs> current = this.nodeConnectedHandler;
			System.EventHandler<ElementPairEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ElementPairEventArgs> updated = (System.EventHandler<ElementPairEventArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ElementPairEventArgs>>(ref this.nodeConnectedHandler, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from nodeConnectedHandler.
		/// </summary>
		public void RemoveChangedHandler(System.EventHandler<ElementPairEventArgs> handler)
		{
			System.EventHandler<ElementPairEventArgs> current = this.nodeConnectedHandler;
			System.EventHandler<ElementPairEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ElementPairEventArgs> updated = (System.EventHandler<ElementPairEventArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ElementPairEventArgs>>(ref this.nodeConnectedHandler, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Invokes every attached handler synchronously, in the order they were attached, with this
		/// model as sender and a new ElementPairEventArgs holding node and link. With no handler
		/// attached, no argument object is created and nothing is called. An exception thrown by
		/// one handler stops the later ones and reaches the caller.
		/// </summary>
		internal void RaiseNodeConnected(global::App.Inventory.NetworkElementInstance node, global::App.Containers.NetworkLink link)
		{
			if (this.nodeConnectedHandler != null)
			{
				this.nodeConnectedHandler(this, new ElementPairEventArgs(node, link));
			}
		}

		/// <summary>
		/// Attaches to nodeDisconnectedHandler, which RaiseNodeDisconnected invokes.
		/// </summary>
		public void AddConnectorRemoved(System.EventHandler<ElementPairEventArgs> handler)
		{
			System.EventHandler<ElementPairEventArgs> current = this.nodeDisconnectedHandler;
			System.EventHandler<ElementPairEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ElementPairEventArgs> updated = (System.EventHandler<ElementPairEventArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ElementPairEventArgs>>(ref this.nodeDisconnectedHandler, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from nodeDisconnectedHandler.
		/// </summary>
		public void RemoveConnectorRemoved(System.EventHandler<ElementPairEventArgs> handler)
		{
			System.EventHandler<ElementPairEventArgs> current = this.nodeDisconnectedHandler;
			System.EventHandler<ElementPairEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ElementPairEventArgs> updated = (System.EventHandler<ElementPairEventArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ElementPairEventArgs>>(ref this.nodeDisconnectedHandler, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Mirrors RaiseNodeConnected for the disconnect list. The argument object has the same
		/// shape, so handlers tell the two notices apart only by which list they joined.
		/// </summary>
		internal void RaiseNodeDisconnected(global::App.Inventory.NetworkElementInstance node, global::App.Containers.NetworkLink link)
		{
			if (this.nodeDisconnectedHandler != null)
			{
				this.nodeDisconnectedHandler(this, new ElementPairEventArgs(node, link));
			}
		}

		/// <summary>
		/// Attaches to snapshotTakenHandler, which PlaceNeighbours below raises after moving the
		/// children.
		/// </summary>
		public void AddChangedHandler(System.EventHandler<ObjectFlagEventArgs> handler)
		{
			System.EventHandler<ObjectFlagEventArgs> current = this.snapshotTakenHandler;
			System.EventHandler<ObjectFlagEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectFlagEventArgs> updated = (System.EventHandler<ObjectFlagEventArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectFlagEventArgs>>(ref this.snapshotTakenHandler, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from snapshotTakenHandler.
		/// </summary>
		public void RemoveChangedHandler(System.EventHandler<ObjectFlagEventArgs> handler)
		{
			System.EventHandler<ObjectFlagEventArgs> current = this.snapshotTakenHandler;
			System.EventHandler<ObjectFlagEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectFlagEventArgs> updated = (System.EventHandler<ObjectFlagEventArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectFlagEventArgs>>(ref this.snapshotTakenHandler, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Rescales the children of element relative to scale, then raises notices and refreshes
		/// name properties, in that order, so handlers already see the children in their new
		/// places. ratio is the element's size dimensions divided by scale. Each child's size is
		/// multiplied by ratio, and its offset from the element is stretched per axis by the same
		/// ratio. flag is only passed on to the snapshot handlers. With no children the loop does
		/// nothing, and only the notices and the refresh run.
		/// </summary>
		internal void PlaceNeighbours(global::App.Facility.AttachedObjectType element, global::Parsing.Scale scale, bool flag)
		{
			foreach (global::App.Facility.AttachedObjectType child in element.Children)
			{
				// ratio is recomputed for each child from the element's current size state, so an
				// element without children never computes it.
				global::Parsing.Scale ratio = element.GetSizeState().GetDimensions() / scale;
				global::Parsing.Scale childScale = ratio * child.GetSizeState().GetDimensions();
				// Worked example: a child 3 units along X from the element, with ratio.X of 2,
				// gets a scaled dX of 6 and ends up 6 units along X from the element's location.
				// The Y and Z offsets scale by ratio.Y and ratio.Z in the same way.
				GalteZa.FacilityDirection offset = child.Location - element.Location;
				GalteZa.FacilityDirection scaledOffset = new GalteZa.FacilityDirection(offset.dX * ratio.X, offset.dY * ratio.Y, offset.dZ * ratio.Z);
				GalteZa.FacilityLocation location = element.Location + scaledOffset;
				// The size components are passed in X, Z, Y order, the same order used for the
				// ObjectSize built for the snapshot notice below.
				child.SetSize(childScale.X, childScale.Z, childScale.Y);
				child.SetLocation((global::Engine.Location2)location, global::PropertyGrid.ValueMode.Standard);
			}
			// NotifyElementMoved runs once, after every child has been placed and before the
			// snapshot handlers.
			this.NotifyElementMoved(element);
			// The snapshot notice carries the element, the scale passed in (not the computed
			// ratio) and flag.
			if (this.snapshotTakenHandler != null)
			{
				this.snapshotTakenHandler(this, new ObjectFlagEventArgs(element, new ObjectSize(scale.X, scale.Z, scale.Y), flag));
			}
			// An element without property values has none to refresh. The notices above have still
			// been raised.
			if (element.GetPropertyValues() != null)
			{
				// Only entries that are ObjectNameProperty instances are refreshed with the
				// element; other property types become null through the as cast and are skipped by
				// the null-conditional call. The using block disposes the list enumerator when the
				// walk ends.
				using (System.Collections.Generic.List<global::App.Model.PropertyInstance>.Enumerator properties = element.GetPropertyValues().GetValuesEnumerator())
				{
					while (properties.MoveNext())
					{
						((object)properties.Current as global::App.Properties.ObjectNameProperty)?.Refresh(element);
					}
				}
			}
		}

		/// <summary>
		/// Attaches to routeChangedHandler, which RaiseRouteChanged invokes.
		/// </summary>
		public void AddRouteChanged(System.EventHandler<ChangeArgs> handler)
		{
			System.EventHandler<ChangeArgs> current = this.routeChangedHandler;
			System.EventHandler<ChangeArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ChangeArgs> updated = (System.EventHandler<ChangeArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ChangeArgs>>(ref this.routeChangedHandler, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from routeChangedHandler.
		/// </summary>
		public void RemoveRouteChanged(System.EventHandler<ChangeArgs> handler)
		{
			System.EventHandler<ChangeArgs> current = this.routeChangedHandler;
			System.EventHandler<ChangeArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ChangeArgs> updated = (System.EventHandler<ChangeArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ChangeArgs>>(ref this.routeChangedHandler, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Wraps element in a new ChangeArgs and invokes the route list with this model as sender.
		/// Nothing happens when no handler is attached.
		/// </summary>
		internal void RaiseRouteChanged(global::App.Facility.AttachedObjectType element)
		{
			if (this.routeChangedHandler != null)
			{
				this.routeChangedHandler(this, new ChangeArgs(element));
			}
		}

		/// <summary>
		/// Attaches to statusChangedHandler, which RaiseStatusChanged invokes.
		/// </summary>
		public void AddStatusChanged(System.EventHandler<ChangeArgs> handler)
		{
			System.EventHandler<ChangeArgs> current = this.statusChangedHandler;
			System.EventHandler<ChangeArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ChangeArgs> updated = (System.EventHandler<ChangeArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ChangeArgs>>(ref this.statusChangedHandler, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from statusChangedHandler.
		/// </summary>
		public void RemoveStatusChanged(System.EventHandler<ChangeArgs> handler)
		{
			System.EventHandler<ChangeArgs> current = this.statusChangedHandler;
			System.EventHandler<ChangeArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ChangeArgs> updated = (System.EventHandler<ChangeArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ChangeArgs>>(ref this.statusChangedHandler, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Same pattern as RaiseRouteChanged, but on the status list, so the two notices reach
		/// separate handlers even though both carry a ChangeArgs holding the element.
		/// </summary>
		internal void RaiseStatusChanged(global::App.Facility.AttachedObjectType element)
		{
			if (this.statusChangedHandler != null)
			{
				this.statusChangedHandler(this, new ChangeArgs(element));
			}
		}

		/// <summary>
		/// Attaches handler to areaChangedHandler with the same compare-and-swap loop; no objects
		/// are visited here, and DetachListenerSource removes the handler again.
		/// </summary>
		public void ForEachObject(System.Action<global::App.Facility.AttachedObjectType> handler)
		{
			System.Action<global::App.Facility.AttachedObjectType> current = this.areaChangedHandler;
			System.Action<global::App.Facility.AttachedObjectType> previous;
			do
			{
				previous = current;
				System.Action<global::App.Facility.AttachedObjectType> updated = (System.Action<global::App.Facility.AttachedObjectType>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.Action<global::App.Facility.AttachedObjectType>>(ref this.areaChangedHandler, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Removes handler from areaChangedHandler, the list that ForEachObject fills. Delegates
		/// match only when target and method are the same, so pass the same delegate instance or
		/// method group that was used when attaching.
		/// </summary>
		public void DetachListenerSource(System.Action<global::App.Facility.AttachedObjectType> handler)
		{
			System.Action<global::App.Facility.AttachedObjectType> current = this.areaChangedHandler;
			System.Action<global::App.Facility.AttachedObjectType> previous;
			do
			{
				previous = current;
				System.Action<global::App.Facility.AttachedObjectType> updated = (System.Action<global::App.Facility.AttachedObjectType>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.Action<global::App.Facility.AttachedObjectType>>(ref this.areaChangedHandler, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Calls the area list with the element alone; handlers get no sender or argument object.
		/// </summary>
		internal void RaiseAreaChanged(global::App.Facility.AttachedObjectType element)
		{
			if (this.areaChangedHandler != null)
			{
				this.areaChangedHandler(element);
			}
		}

		/// <summary>
		/// Attaches to labelChangedHandler, which RaiseLabelChanged invokes.
		/// </summary>
		public void AddChangedHandler(System.EventHandler<ObjectIndexEventArgs> handler)
		{
			System.EventHandler<ObjectIndexEventArgs> current = this.labelChangedHandler;
			System.EventHandler<ObjectIndexEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectIndexEventArgs> updated = (System.EventHandler<ObjectIndexEventArgs>)global::System.Delegate.Combine(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectIndexEventArgs>>(ref this.labelChangedHandler, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Detaches from labelChangedHandler.
		/// </summary>
		public void RemoveChangedHandler(System.EventHandler<ObjectIndexEventArgs> handler)
		{
			System.EventHandler<ObjectIndexEventArgs> current = this.labelChangedHandler;
			System.EventHandler<ObjectIndexEventArgs> previous;
			do
			{
				previous = current;
				System.EventHandler<ObjectIndexEventArgs> updated = (System.EventHandler<ObjectIndexEventArgs>)global::System.Delegate.Remove(previous, handler);
				current = global::System.Threading.Interlocked.CompareExchange<System.EventHandler<ObjectIndexEventArgs>>(ref this.labelChangedHandler, updated, previous);
			}
			while ((object)current != (object)previous);
		}

		/// <summary>
		/// Reads the field once through the null-conditional, so the null test and the call use the
		/// same delegate. With no handler, no argument object is allocated. index is passed on
		/// unchanged inside the ObjectIndexEventArgs.
		/// </summary>
		internal void RaiseLabelChanged(global::App.Facility.AttachedObjectType element, int index)
		{
			this.labelChangedHandler?.Invoke(this, new ObjectIndexEventArgs(element, index));
		}
	}
}
