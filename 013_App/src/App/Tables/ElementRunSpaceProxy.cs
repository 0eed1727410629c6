/*
 * A pooled context that carries an associated object run space, a context element run space, a
 * parent object run space and its own copy of table row references, and forwards tracing, warnings
 * and errors to one of them. RunSpacePool.Acquire fills it through Initialize, and
 * RunSpacePool.Release empties it through Clear. Dispose hands it back to the run's pool, so it
 * must not be used after disposal. ResolveRunSpace picks the target of each forwarded call in a
 * fixed order: the associated object first, then the parent, then the context element when that is
 * an object run space.
 */
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Tokens;
using AddInRegistry;
using Engine;
using App.Definitions;
using System;
using AutoCompleteProviders;
using App.Model;

namespace App.Tables
{
    internal sealed class ElementRunSpaceProxy(SimulationRun run) : IRunSpaceContext, ITraceSink, IDisposable
    {
        private SimulationRun simulationRun = run;

        /// <summary>
        /// Link to the next free proxy while this one sits on the pool's free list. It is null
        /// while the proxy is in use.
        /// </summary>
        private ElementRunSpaceProxy nextPooled;
        private ObjectRunSpace associatedObjectRunSpace;
        private ElementRunSpace contextElementRunSpace;
        private ObjectRunSpace parentRunSpace;
        /// <summary>
        /// Created once per proxy and reused. Initialize clears it and copies the caller's rows
        /// into it instead of keeping the caller's cache.
        /// </summary>
        private RefSetCache tableRowReferences = new(run, null);

        public void Initialize(ObjectRunSpace objectRunSpace, ElementRunSpace contextElementRunSpace, ObjectRunSpace parentObjectRunSpace, RefSetCache tableRows)
        {
            SetAssociatedObjectRunSpace(objectRunSpace);
            ContextElementRunSpace = contextElementRunSpace;
            ParentRunSpace = parentObjectRunSpace;
            tableRowReferences.Clear();
            tableRowReferences.CopyFrom(tableRows);
        }

        public ElementRunSpaceProxy GetNextPooled() => nextPooled;
        public void SetNextPooled(ElementRunSpaceProxy proxy) => nextPooled = proxy;
        /// <summary>
        /// Drops the run space links and the pool link. The table row cache stays filled until the
        /// next Initialize clears it.
        /// </summary>
        internal void Clear()
        {
            SetAssociatedObjectRunSpace(null);
            ContextElementRunSpace = null;
            ParentRunSpace = null;
            SetNextPooled(null);
        }

        public ObjectRunSpace AssociatedObjectRunSpace => associatedObjectRunSpace;

        private void SetAssociatedObjectRunSpace(ObjectRunSpace objectRunSpace) => associatedObjectRunSpace = objectRunSpace;

        /// <summary>
        /// Null when the context element is not an object run space.
        /// </summary>
        public ObjectRunSpace GetContextObjectRunSpace() => ContextElementRunSpace as ObjectRunSpace;

        public ElementRunSpace ContextElementRunSpace
        {
            get => contextElementRunSpace;
            private set => contextElementRunSpace = value;
        }

        public ObjectRunSpace ParentRunSpace
        {
            get => parentRunSpace;
            private set => parentRunSpace = value;
        }

        public ObjectRunSpace ParentObjectRunSpace => ParentRunSpace;

        public Element MyElementInstance => AssociatedObjectRunSpace?.Definition;

        public RefSetCache GetTableRowReferences() => tableRowReferences;

        /// <summary>
        /// Example: with no associated object and a parent set, the parent is used. When all three
        /// are null, or only a context element that is not an object run space is set, the result
        /// is null.
        /// </summary>
        private ObjectRunSpace ResolveRunSpace() => AssociatedObjectRunSpace ?? (ParentRunSpace ?? GetContextObjectRunSpace());

        /// <summary>
        /// Unlike the forwarding methods below, this reads TraceFlag with no null check, so it
        /// needs ResolveRunSpace to find a run space.
        /// </summary>
        public bool TraceFlag => ResolveRunSpace().TraceFlag;

        /// <summary>
        /// Each forwarding method drops the call when no run space resolves.
        /// </summary>
        public void traceMethod(TokenRunSpace token, ExperimentPhase phase, string message)
            => ResolveRunSpace()?.traceMethod(token, phase, message);

        public void traceMethod(double time, TokenRunSpace token, ExperimentPhase phase, string message)
            => ResolveRunSpace()?.traceMethod(time, token, phase, message);

        public void runtimeWarningHandler(ObjectRunSpace source, RuntimeWarning warning, TokenRunSpace token, string message, string context, string details)
            => ResolveRunSpace()?.runtimeWarningHandler(source, warning, token, message, context, details);

        public void runtimeWarningHandler(ObjectRunSpace source, RuntimeWarning warning, double time, TokenRunSpace token, string message, string context, string details)
            => ResolveRunSpace()?.runtimeWarningHandler(source, warning, time, token, message, context, details);

        public void runtimeErrorHandler(IRunSpaceContext context, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace)
            => ResolveRunSpace()?.runtimeErrorHandler(context, instance, property, message, foreignElementRunSpace);

        public void runtimeErrorHandler(double time, IRunSpaceContext context, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace)
            => ResolveRunSpace()?.runtimeErrorHandler(time, context, instance, property, message, foreignElementRunSpace);

        /// <summary>
        /// Returns the proxy through the pool of the run given at construction, which clears it and
        /// pushes it onto the free list.
        /// </summary>
        public void Dispose() => simulationRun.GetRunSpacePool().Release(this);
    }
}
