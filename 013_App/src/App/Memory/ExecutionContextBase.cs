/*
 * Holds the state one execution of object logic runs in: the object instance, run-space context,
 * parent run space, optional foreign element and trace sink. On first use it lazily builds helpers
 * for execution information, the calendar and random sampling. Most helpers reach the run by
 * casting the parent object to ElementRunSpace and asking it for its run-space context, so they
 * need a parent of that type. Derived classes build candidate contexts through
 * CreateExecutionContextWithCandidate and can observe calendar events through the two virtual
 * hooks.
 */
using System;

using GalteZa;

namespace App.Memory
{
	abstract class ExecutionContextBase : IExecutionContext
	{
		/// <summary>
		/// Null until ExecutionInformation is first read; IsInformationFlagged treats null as "no
		/// error reported".
		/// </summary>
		private ExecutionContextBase.ExecutionInformation2 executionInformation;

		private App.Model.ObjectInstance objectInstance;
		private ExecutionContextBase.ExecutionCalendar calendar;

		private AutoCompleteProviders.IRunSpaceContext runSpaceContext;
		private ExecutionContextBase.RandomSource random;

		private App.Elements.ElementRunSpace foreignObject;
		private App.Tokens.TokenRunSpace token;
		private App.Facility.ObjectRunSpace parentObject;

		private Engine.ITraceSink traceSink;

		/// <summary>
		/// Stays -1 until EnterScope sets a level.
		/// </summary>
		private int scopeLevel = -1;

		protected ExecutionContextBase(AutoCompleteProviders.IRunSpaceContext context, App.Facility.ObjectRunSpace parent, App.Model.ObjectInstance instance, Engine.ITraceSink sink)
		{
			runSpaceContext = context;
			// Non-null only when the context is a TokenRunSpace; ReportError with a property and
			// TraceInformation pass this value to the trace sink.
			token = context as App.Tokens.TokenRunSpace;
			objectInstance = instance;
			parentObject = parent;
			traceSink = sink;
		}
		/// <summary>
		/// Shares the other context's references, including its calendar, but not its random source
		/// or execution information, which are created fresh on first use; scopeLevel starts again
		/// at -1.
		/// </summary>
		protected ExecutionContextBase(ExecutionContextBase other, App.Facility.ObjectRunSpace foreign)
		{
			runSpaceContext = other.runSpaceContext;
			token = other.token;
			objectInstance = other.objectInstance;
			parentObject = other.parentObject;
			traceSink = other.traceSink;
			calendar = other.calendar;
			foreignObject = foreign;
		}

		public override string ToString()
		{
			string text = string.Empty;
			if (objectInstance != null)
				text += string.Format("Object: {0} ", objectInstance.InstanceName);
			if (parentObject != null)
				text += string.Format("Parent: {0} ", parentObject.Name);
			if (foreignObject != null)
				text += string.Format("Foreign: {0} ", foreignObject.Name);
			if (text.Length > 0)
				return text;
			return base.ToString();
		}

		public App.Model.ObjectInstance GetObjectInstance()
		{
			return objectInstance;
		}
		public AutoCompleteProviders.IRunSpaceContext GetModelObject()
		{
			return runSpaceContext;
		}
		public App.Tokens.TokenRunSpace GetComponentObject()
		{
			return token;
		}
		public App.Facility.ObjectRunSpace GetParentObject()
		{
			return parentObject;
		}

		public App.Elements.ElementRunSpace GetForeignObject()
		{
			return foreignObject;
		}
		protected void SetForeignObject(App.Elements.ElementRunSpace foreign)
		{
			foreignObject = foreign;
		}

		private Engine.ITraceSink GetTraceSink()
		{
			return traceSink;
		}

		public int GetScopeLevel()
		{
			return scopeLevel;
		}
		public IDisposable EnterScope(int level)
		{
			return new ExecutionContextBase.ScopeRestorer(this, level);
		}

		public IExecutionInformation ExecutionInformation
		{
			get {
				if (executionInformation == null)
					executionInformation = new ExecutionContextBase.ExecutionInformation2(this);
				return executionInformation;
			}
		}
		public bool IsInformationFlagged()
		{
			return executionInformation?.IsErrorReported() ?? false;
		}

		protected virtual void CalendarEventScheduled(AgentStatistics.ScheduledItem item)
		{
		}
		protected virtual IDisposable CalendarEventExecuting(AgentStatistics.ScheduledItem item)
		{
			return null;
		}

		protected AgentStatistics.CalendarCore GetEventCore()
		{
			// Needs a non-null parent; the Calendar getter relies on this.
			return GetParentObject().GetTimeSource();
		}

		public ICalendar Calendar
		{
			get {
				// The copy constructor copies this reference, so contexts derived from one another
				// share the same calendar once it exists.
				if (calendar == null)
					calendar = new ExecutionContextBase.ExecutionCalendar(this, GetEventCore());
				return calendar;
			}
		}

		public GalteZa.IRandom Random
		{
			get {
				if (random == null)
					random = new ExecutionContextBase.RandomSource(((App.Elements.ElementRunSpace)GetParentObject()).GetRunSpaceContext().GetRandomStreams());
				return random;
			}
		}

		public IExecutionGlobalData ModelGlobalData
		{
			get {
				// Builds a new wrapper on each read, but every wrapper reads and writes the same
				// ModelVariables of the run.
				return new ExecutionContextBase.GlobalDataAccess(((App.Elements.ElementRunSpace)GetParentObject()).GetRunSpaceContext());
			}
		}

		public IExecutionContext WithCandidate(IIntelligentObjectRuntimeData candidate)
		{
			ValueProviders.FacilityRuntimeData runtimeData = candidate as ValueProviders.FacilityRuntimeData;
			// A candidate that is not FacilityRuntimeData reaches the derived factory as null.
			return this.CreateExecutionContextWithCandidate(this, runtimeData != null ? runtimeData.GetElement() : null);
		}

		protected abstract ExecutionContextBase CreateExecutionContextWithCandidate(ExecutionContextBase context, App.Facility.ObjectRunSpace candidate);

		internal void ThrowIfCrossThread()
		{
			// Does nothing when there is no parent.
			parentObject?.GetTimeSource().l<DorvetecCrossThreadException>();
		}

		#region Nested type: ScopeRestorer
		private class ScopeRestorer : IDisposable
		{
			private ExecutionContextBase owner;
			private int previousLevel;

			public ScopeRestorer(ExecutionContextBase context, int level)
			{
				owner = context;
				previousLevel = owner.scopeLevel;
				owner.scopeLevel = level;
			}

			public void Dispose()
			{
				owner.scopeLevel = previousLevel;
			}
		}
		#endregion

		#region Nested type: ExecutionInformation2
		private class ExecutionInformation2 : IExecutionInformation
		{
			private ExecutionContextBase owner;
			private bool errorReported;

			public ExecutionInformation2(ExecutionContextBase context)
			{
				owner = context;
			}

			public bool IsErrorReported()
			{
				return errorReported;
			}

			public void SetErrorReported(bool reported)
			{
				errorReported = reported;
			}

			public void ReportError(string str)
			{
				// The flag is set before the sink is called, so it stays set even if the handler
				// throws.
				this.SetErrorReported(true);

				// This overload passes the model object, whereas the overload with a property
				// passes the component object.
				owner.GetTraceSink().runtimeErrorHandler(
					       owner.GetParentObject().GetTimeSource().d(),
					       owner.GetModelObject(),
					       owner.GetObjectInstance(),
					       null,
					       str,
					       null);
			}

			public void ReportError(IPropertyReader property, string str)
			{
				this.SetErrorReported(true);

				// Property readers that are not PropertyInstance are reported with a null
				// property.
				owner.GetTraceSink().runtimeErrorHandler(
					       owner.GetParentObject().GetTimeSource().d(),
					       owner.GetComponentObject(),
					       owner.GetObjectInstance(),
					       property as App.Model.PropertyInstance,
					       str,
					       null);
			}

			public void TraceInformation(string message)
			{
				// The message is dropped unless the sink's TraceFlag is set.
				if (owner.GetTraceSink().TraceFlag)
					owner.GetTraceSink().traceMethod(owner.GetParentObject().GetTimeSource().d(), owner.GetComponentObject(), App.Diagnostics.ExperimentPhase.Member0, message);
			}

			public string ProjectName
			{
				get { return ((App.Elements.ElementRunSpace)owner.GetParentObject()).GetRunSpaceContext().GetProjectName(); }
			}

			public string ProjectFolder
			{
				get { return ((App.Elements.ElementRunSpace)owner.GetParentObject()).GetRunSpaceContext().GetProjectFolder(); }
			}

			public string ModelName
			{
				get { return ((App.Elements.ElementRunSpace)owner.GetParentObject()).GetRunSpaceContext().GetModelName(); }
			}

			public string ExperimentName
			{
				get { return ((App.Elements.ElementRunSpace)owner.GetParentObject()).GetRunSpaceContext().GetExperimentName(); }
			}

			public string ScenarioName
			{
				get { return ((App.Elements.ElementRunSpace)owner.GetParentObject()).GetRunSpaceContext().GetScenarioName(); }
			}

			public int ReplicationNumber
			{
				get { return ((App.Elements.ElementRunSpace)owner.GetParentObject()).GetRunSpaceContext().GetReplicationIndex(); }
			}

			public Guid ResultSetId
			{
				get { return ((App.Elements.ElementRunSpace)owner.GetParentObject()).GetRunSpaceContext().GetResultSetId(); }
			}

			public DateTime ResultSetTimeStampUtc
			{
				get { return ((App.Elements.ElementRunSpace)owner.GetParentObject()).GetRunSpaceContext().GetResultSetTimestamp(); }
			}

			public void NotifyTextFileWritten(string original, string actual)
			{
				// Records a mapping from the original to the actual name only when they differ; a
				// later write with the same original overwrites the earlier mapping.
				if (!original.Equals(actual)) {
					((App.Elements.ElementRunSpace)owner.GetParentObject()).GetRunSpaceContext().GetStringParameters()[original] = actual;
				}
			}

			public string GetDisplayUnitLabel(DorvetecUnitType unitType)
			{
				return ((App.Elements.ElementRunSpace)owner.GetParentObject()).GetRunSpaceContext().GetUnitLabel(global::TransformScopes.UnitConverter.A(unitType));
			}

			public double ConvertToDisplayUnits(double value, DorvetecUnitType unitType)
			{
				return ((App.Elements.ElementRunSpace)owner.GetParentObject()).GetRunSpaceContext().ConvertUnits(value, global::TransformScopes.UnitConverter.A(unitType));
			}
		}
		#endregion

		#region Nested type: CalendarScheduleResult
		private class CalendarScheduleResult : ICalendarScheduleResult
		{
			private readonly bool wasScheduled;

			public CalendarScheduleResult(bool scheduled)
			{
				wasScheduled = scheduled;
			}

			public bool WasScheduled
			{
				get { return wasScheduled; }
			}
		}
		#endregion

		#region Nested type: ExecutionCalendar
		private class ExecutionCalendar : ICalendar
		{
			private ExecutionContextBase owner;
			private AgentStatistics.CalendarCore core;

			public ExecutionCalendar(ExecutionContextBase context, AgentStatistics.CalendarCore calendarCore)
			{
				owner = context;
				core = calendarCore;
			}

			#region Nested type: EventHandlerHolder
			private class EventHandlerHolder
			{
				private GalteZa.CalendarEventHandler handler;
				private object data;

				public EventHandlerHolder(GalteZa.CalendarEventHandler eventHandler, object eventData)
				{
					handler = eventHandler;
					data = eventData;
				}

				public void Invoke()
				{
					if (this.handler != null)
						this.handler(this.data);
				}
			}
			#endregion

			private void ExecuteScheduledItem(AgentStatistics.ScheduledItem item)
			{
				// A null from CalendarEventExecuting is allowed by using and means no cleanup
				// runs; items whose state is not an EventHandlerHolder run nothing.
				using (owner?.CalendarEventExecuting(item)) {
					(item.State() as EventHandlerHolder)?.Invoke();
				}
			}

			public double TimeNow
			{
				get {
					core.l<DorvetecCrossThreadException>();
					return core.d();
				}
			}

			public void ScheduleEvent(double time, object data, CalendarEventHandler handler)
			{
				core.l<DorvetecCrossThreadException>();

				// TimeNow repeats the thread check, so a time earlier than now is rejected and a
				// time equal to now is accepted.
				if (time < this.TimeNow)
					throw new ArgumentException("Time must be greater than or equal to the Calendar's TimeNow");

				AgentStatistics.ScheduledItem item = core.a().A();
				item.Handler(new AgentStatistics.BreakpointHandler(this.ExecuteScheduledItem));
				item.State(new EventHandlerHolder(handler, data));
				item.DueTime(time);
				// Items due exactly now go through e, and later items go through A.
				if (time == TimeNow) {
					core.e(item);
				}
				else {
					core.A(item);
				}
				// The derived hook sees the item only after it has been queued.
				owner?.CalendarEventScheduled(item);
			}

			public ICalendarScheduleResult ScheduleCurrentEvent(object data, CalendarEventHandler handler)
			{
				// On the owning thread the event is scheduled at once. Otherwise a closure is
				// posted; it reads core.d() when it runs, so the due time is the time at
				// execution, not at posting. The result only reports what Post returned.
				if (core.CanChangeFromThisThread()) {
					ScheduleEvent(core.d(), data, handler);
					return new CalendarScheduleResult(true);
				}
				else {
					return new CalendarScheduleResult(core.Post(() => { ScheduleEvent(core.d(), data, handler); }));
				}
			}
		}
		#endregion

		#region Nested type: RandomSource
		private class RandomSource : IRandom
		{
			private readonly global::Containers.RandomStreamCache streams;

			public RandomSource(global::Containers.RandomStreamCache randomStreams)
			{
				streams = randomStreams;
			}

			public double GetRandomSample(int streamNumber)
			{
				// The stream is looked up by number on every call rather than cached here.
				var stream = streams.A(streamNumber);
				return stream.b();
			}
		}
		#endregion

		#region Nested type: GlobalDataAccess
		private class GlobalDataAccess : IExecutionGlobalData
		{
			private readonly AddInRegistry.SimulationRun run;

			public GlobalDataAccess(AddInRegistry.SimulationRun simulationRun)
			{
				run = simulationRun;
			}

			public object GetData(string key)
			{
				object value = null;
				// A missing key and a key stored with null both give null.
				if (run.ModelVariables.TryGetValue(key, out value))
					return value;
				return null;
			}

			public void SetData(string key, object value)
			{
				// The indexer adds a new key or overwrites an existing one.
				run.ModelVariables[key] = value;
			}
		}
		#endregion
	}
}
