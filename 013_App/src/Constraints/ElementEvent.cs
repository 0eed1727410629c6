/*
 * Represents one event of an element run space and dispatches it to two kinds of listeners:
 * delegate handlers added through AddHandler, and EventTrigger objects that Subscribe takes from
 * the run space's trigger pool. Firing calls the handlers first, then each trigger in list order,
 * and afterwards removes and releases the triggers that are no longer enabled. Unsubscribe,
 * UnsubscribeFor and UnsubscribeAllFor remove triggers and release them to the same pool, and
 * Reset empties both listener sets. EventNameProperty turns an event name, or an Element.Event
 * pair, into the ElementEvent of a run space.
 */
using System;
using System.Collections.Generic;
using App.Bindings;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Storage;
using App.Tables;
using AutoCompleteProviders;
using GalteZa;

namespace Constraints
{
	internal class ElementEvent : IEvent
	{
		private readonly EventDefinitionBinding _dorvetecEventDef;
		private readonly ElementRunSpace _elementRunSpace;
		/// <summary>
		/// Created on the first Subscribe; every method that reads it checks it for null first.
		/// </summary>
		private List<EventTrigger> _dorvetecEventListeners;
		private EventHandler<EventFiredArgs> _eventListenerFiredCallback;

		public ElementEvent( EventDefinitionBinding eventDefinition, ElementRunSpace elementRunSpace )
		{
			_dorvetecEventDef = eventDefinition;
			_elementRunSpace = elementRunSpace;
		}

		public ElementRunSpace GetRunSpace()
		{
			return _elementRunSpace;
		}

		public virtual string Name => _dorvetecEventDef.definition.Name;

		/// <summary>
		/// Example: a run space with hierarchical name Line1.Timer1 and an event named Event gives
		/// Line1.Timer1.Event, while a root run space, or none, gives just Event.
		/// </summary>
		public virtual string GetHierarchicalName()
		{
			if( GetRunSpace() == null || GetRunSpace().IsRoot() ) { return Name; }

			return GetRunSpace().HierarchicalName + "." + Name;
		}

		/// <summary>
		/// Subscribes with no condition, no owner, an empty table source and index -1.
		/// </summary>
		public EventTrigger Subscribe( IRunSpaceContext context, EventHandler<EventFiredArgs> handler, bool enabled = true )
		{
			return Subscribe( context, ResolvedSlot<ExpressionProperty>.Empty, null, TableSource.Empty, -1, handler, enabled );
		}

		/// <summary>
		/// The context's parent object run space becomes the trigger's owner.
		/// </summary>
		public EventTrigger Subscribe( IRunSpaceContext context, ResolvedSlot<ExpressionProperty> eventConditionPropertyInstance, TableSource tableSource, int index, EventHandler<EventFiredArgs> handler, bool enabled = true )
		{
			return Subscribe( context, eventConditionPropertyInstance, context.ParentObjectRunSpace, tableSource, index, handler, enabled );
		}

		public EventTrigger Subscribe( IRunSpaceContext context, ResolvedSlot<ExpressionProperty> eventConditionPropertyInstance, ObjectRunSpace owner, TableSource tableSource, int index, EventHandler<EventFiredArgs> handler, bool enabled = true )
		{
			if( _dorvetecEventListeners == null )
			{
				_dorvetecEventListeners = new List<EventTrigger>();
			}

			// Triggers come from the token finder of this event's own run space, and each one must
			// be handed back through Release once it leaves the list.
			EventTrigger trigger = GetRunSpace().GetRunSpaceContext().GetEventTriggerPool().Acquire( context, this, eventConditionPropertyInstance, owner, tableSource, index, handler, enabled );
			_dorvetecEventListeners.Add( trigger );

			return trigger;
		}

		/// <summary>
		/// Forwards to the two-argument Subscribe.
		/// </summary>
		public EventTrigger A( IRunSpaceContext context, EventHandler<EventFiredArgs> handler, bool enabled = true )
		{
			return Subscribe( context, handler, enabled );
		}

		public void Unsubscribe( EventTrigger trigger )
		{
			if( _dorvetecEventListeners == null ) { return; }

			_dorvetecEventListeners.Remove( trigger );
			GetRunSpace().GetRunSpaceContext().GetEventTriggerPool().Release( trigger );
		}

		/// <summary>
		/// Removes and releases only the first trigger whose run space is the context;
		/// UnsubscribeAllFor removes all of them.
		/// </summary>
		public void UnsubscribeFor( IRunSpaceContext context )
		{
			if( _dorvetecEventListeners == null ) { return; }

			for( int i = 0; i < _dorvetecEventListeners.Count; i++ )
			{
				EventTrigger trigger = _dorvetecEventListeners[ i ];
				if( trigger.GetRunSpace() == context )
				{
					_dorvetecEventListeners.RemoveAt( i );
					GetRunSpace().GetRunSpaceContext().GetEventTriggerPool().Release( trigger );

					return;
				}
			}
		}

		public void UnsubscribeAllFor( IRunSpaceContext context )
		{
			if( _dorvetecEventListeners == null ) { return; }

			int i = 0;
			// The index advances only when nothing was removed, because RemoveAt shifts the next
			// trigger into slot i.
			while( i < _dorvetecEventListeners.Count )
			{
				EventTrigger trigger = _dorvetecEventListeners[ i ];
				if( trigger.GetRunSpace() == context )
				{
					_dorvetecEventListeners.RemoveAt( i );
					GetRunSpace().GetRunSpaceContext().GetEventTriggerPool().Release( trigger );
				}
				else
				{
					i++;
				}
			}
		}

		public void Fire()
		{
			FireCore( null, null, null, null, -1 );
		}

		public void Fire( ObjectRunSpace source )
		{
			FireCore( source, null, null, null, -1 );
		}

		public void A( ObjectRunSpace source )
		{
			Fire( source );
		}

		public void Fire( ObjectRunSpace source, Table2 table, ObjectRunSpace rowOwner, int index )
		{
			FireCore( source, null, table, rowOwner, index );
		}

		public void Fire( ObjectRunSpace source, ObjectRunSpace associated )
		{
			FireCore( source, associated, null, null, -1 );
		}

		private void FireCore( ObjectRunSpace source, ObjectRunSpace associated, Table2 table, ObjectRunSpace rowOwner, int index )
		{
			if ( _eventListenerFiredCallback != null )
            {
				// Handlers run before any trigger and receive the same source, associated object,
				// table, row owner and index.
				_eventListenerFiredCallback( this, new EventFiredArgs( this, null, source, associated, table, rowOwner, index ) );
			}

			if( _dorvetecEventListeners != null )
			{
				int i;
				// Count is read on every pass, so a trigger that a listener subscribes during
				// firing is fired in this same loop.
				for( i = 0; i < _dorvetecEventListeners.Count; i++ )
				{
					_dorvetecEventListeners[ i ].Fire( source, associated, table, rowOwner, index );
				}

				i = 0;
				// Example: triggers A (enabled), B and C (both disabled) leave only A, and B and C
				// are released to the pool after every trigger has fired.
				while( i < _dorvetecEventListeners.Count )
				{
					EventTrigger trigger = _dorvetecEventListeners[ i ];
					if( !trigger.IsEnabled() )
					{
						_dorvetecEventListeners.RemoveAt( i );
						GetRunSpace().GetRunSpaceContext().GetEventTriggerPool().Release( trigger );
					}
					else
					{
						i++;
					}
				}
			}
		}

		public void AddHandler( EventHandler<EventFiredArgs> handler )
		{
			// Delegate.Combine with a null callback returns the handler itself, so the first
			// AddHandler needs no special case; Delegate.Remove in RemoveHandler leaves null once
			// the last handler goes.
			_eventListenerFiredCallback = ( EventHandler<EventFiredArgs> )Delegate.Combine( _eventListenerFiredCallback, handler );
		}

		public void A( EventHandler<EventFiredArgs> handler )
		{
			AddHandler( handler );
		}

		public void RemoveHandler( EventHandler<EventFiredArgs> handler )
		{
			_eventListenerFiredCallback = ( EventHandler<EventFiredArgs> )Delegate.Remove( _eventListenerFiredCallback, handler );
		}

		public void a( EventHandler<EventFiredArgs> handler ) => RemoveHandler( handler );

		public void a( IRunSpaceContext context ) => UnsubscribeFor( context );

		public void Reset( ResultKind kind )
		{
			if( _dorvetecEventListeners != null )
			{
				_dorvetecEventListeners.Clear();
			}

			_eventListenerFiredCallback = null;
		}

		string IEvent.Name => _dorvetecEventDef.definition.Name;

		void IEvent.Fire()
		{
			// A call through the interface first checks that the run space's time source allows
			// the access, and throws DorvetecCrossThreadException otherwise.
			GetRunSpace()?.GetTimeSource().ValidateAsyncPropertyAccessorUse<DorvetecCrossThreadException>();
			Fire();
		}
	}
}

namespace App.Elements
{
	internal partial class EventNameProperty
	{
		/// <summary>
		/// The event the value names: the event of that name among the events of the model the row
		/// belongs to; null when the value names none.
		/// </summary>
		public App.FunctionBases.EventDefinition GetEventDefinition()
		{
			// Surrounding whitespace is trimmed before the lookup; an empty name or a null HXm
			// gives null.
			string name = HXJ?.Trim();
			if (string.IsNullOrEmpty(name) || HXm == null)
				return null;
			return HXm.GetEvents().Find(name);
		}

		/// <summary>
		/// The event the value names while a model runs: the run space's own instance of the named
		/// event (the object run space given, else the context's parent object), found by the
		/// event's position as EventDefinitionBinding.ResolveTrigger finds it; null when it names none.
		/// </summary>
		public Constraints.ElementEvent GetEvent(AutoCompleteProviders.IRunSpaceContext context, App.Facility.ObjectRunSpace objectRunSpace, int index)
		{
			App.FunctionBases.EventDefinition definition = GetEventDefinition();
			ElementRunSpace runSpace = objectRunSpace ?? context?.ParentObjectRunSpace;
			// "Element.Event" names the event of one of the object's elements (a timer's Event).
			string name = HXJ?.Trim();
			// Example: Timer1.Event gives dot 6, element Timer1 and event Event; dot > 0 rejects a
			// leading dot. This form is tried only when the whole name matched no event of the
			// model.
			int dot = name?.IndexOf('.') ?? -1;
			if (definition == null && dot > 0 && runSpace is App.Facility.ObjectRunSpace owner && owner.ElementRunSpaces != null)
			{
				ElementRunSpace element = System.Linq.Enumerable.FirstOrDefault(owner.ElementRunSpaces, item => Csv.NameComparer.AreEqual(item.Name, name.Substring(0, dot)));
				// The position in the element definition's event list indexes the element's
				// EventRunSpaces, so both lists must keep the same order; an unknown element or
				// event gives null.
				int position = element == null ? -1 : element.Definition.Events.FindIndex(binding => Csv.NameComparer.AreEqual(binding.definition.Name, name.Substring(dot + 1)));
				return position < 0 ? null : element.EventRunSpaces[position];
			}
			// An index outside EventRunSpaces gives null instead of an exception.
			if (definition == null || runSpace == null || definition.index < 0 || definition.index >= runSpace.EventRunSpaces.Length)
				return null;
			return runSpace.EventRunSpaces[definition.index];
		}

		/// <summary>
		/// Whether the value names an event of the run space (a process with a triggering event is
		/// entered through it).
		/// </summary>
		public bool Evaluate(AutoCompleteProviders.IRunSpaceContext context, App.Facility.ObjectRunSpace objectRunSpace)
		{
			return GetEvent(context, objectRunSpace, -1) != null;
		}
	}
}
