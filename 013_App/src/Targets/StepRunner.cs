/*
 * Holds the per-execution state of one scripted step on a token. ScriptedStepBase.Execute creates
 * a StepRunner, passes it to the step code, and ProcessExit reads its flags. It records whether
 * the step has already exited and whether a calendar event is still scheduled. It also keeps two
 * optional callbacks: one run when a scheduled event fires, and one run after ProceedOut has moved
 * the token on.
 */
using AgentStatistics;
using App.Elements;
using App.Facility;
using App.Memory;
using App.Tokens;
using GalteZa;
using System;

namespace Targets
{
    /// <summary>
    /// Internal data class to track execution state for a process step running on a token. 
    /// This class is a context/context wrapper along with state that should only be visible
    /// to the step implementation code.
    /// </summary>
    class StepRunner : ExecutionContextBase, IStepExecutionContext
    {
        /// <summary>
        /// Invoked when a scheduled calendar event starts executing; its IDisposable is returned in
        /// place of the base behaviour.
        /// </summary>
        Func<IDisposable>? _codeExecutionSrc;
        /// <summary>
        /// Set by ProcessExit through SetExited; a second exit attempt while it is true throws
        /// InvalidOperationException.
        /// </summary>
        bool _hasCompletedExecution;
        /// <summary>
        /// True from scheduling until execution of a calendar event; ProcessExit throws if the step
        /// tries to exit while it is set.
        /// </summary>
        bool _scheduledCalendarEvent;
        /// <summary>
        /// Run at the end of ProceedOut, after the token has been routed to an exit.
        /// </summary>
        Action? _calendarEventCompletion;

        public StepRunner(TokenRunSpace token, ScriptedStepBase process)
            : base(token, token.ParentObjectRunSpace2, process, token)
        {
        }

        /// <summary>
        /// The event is recorded by the base class and also scheduled on the object returned by the
        /// base GetComponentObject, which ProceedOut hands to ProcessExit as the token.
        /// </summary>
        protected override void CalendarEventScheduled(ScheduledItem calendarEvent)
        {
            base.CalendarEventScheduled(calendarEvent);
            _scheduledCalendarEvent = true;
            base.GetComponentObject().Schedule(calendarEvent);
        }

        protected override IDisposable? CalendarEventExecuting(ScheduledItem calendarEvent)
        {
            // The event is removed from that schedule and the flag cleared before any callback
            // runs, so the callback may exit the step.
            base.GetComponentObject().UnScheduleExecutingCalendarEvent(calendarEvent);
            _scheduledCalendarEvent = false;

            if (GetObjectInstance() != null)
                return GetObjectInstance().Invoke();

            return base.CalendarEventExecuting(calendarEvent);
        }

        /// <summary>
        /// Hides the base method of the same name. Inside this class, the base versions are reached
        /// through base.
        /// </summary>
        public new Func<IDisposable>? GetObjectInstance()
        {
            return _codeExecutionSrc;
        }

        public void SetExecutingCallback(Func<IDisposable>? value)
        {
            _codeExecutionSrc = value;
        }

        internal new bool GetModelObject()
        {
            return _hasCompletedExecution;
        }

        internal void SetExited(bool value)
        {
            _hasCompletedExecution = value;
        }

        internal new bool GetComponentObject()
        {
            return _scheduledCalendarEvent;
        }

        public IElementData? AssociatedObject
        {
            get { return ((ElementRunSpace)base.GetModelObject().AssociatedObjectRunSpace)?.GetElementData(); }
        }

        public double ReturnValue
        {
            get { return base.GetComponentObject().GetStatistics().GetReturnValue(); }
            set { base.GetComponentObject().GetStatistics().SetReturnValue(value); }
        }

        /// <summary>
        /// Used by CreateExecutionContextWithCandidate; it copies none of this instance's callbacks
        /// or flags.
        /// </summary>
        public StepRunner(ExecutionContextBase executionState, ObjectRunSpace candidate)
            : base(executionState, candidate)
        {
        }

        protected override ExecutionContextBase CreateExecutionContextWithCandidate(ExecutionContextBase context, ObjectRunSpace candidate)
        {
            return new StepRunner(context, candidate);
        }

        /// <summary>
        /// Leaves a step that returned earlier without exiting. ProcessExit runs in Proceed mode,
        /// so after routing the token it also resumes the token's process flow, and only then is
        /// the completion callback invoked. With ExitType.Wait nothing is routed, but the callback
        /// still runs.
        /// </summary>
        public void ProceedOut(ExitType exitType)
        {
            ((ScriptedStepBase)base.GetObjectInstance()).ProcessExit(exitType, base.GetComponentObject(), this, ScriptedStepBase.ProceedMode.Proceed);
            _calendarEventCompletion?.Invoke();
        }

        public new Action? GetParentObject()
        {
            return _calendarEventCompletion;
        }

        public void SetProceedCallback(Action? value)
        {
            _calendarEventCompletion = value;
        }

    }
}
