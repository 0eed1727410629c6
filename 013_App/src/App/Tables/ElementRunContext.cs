/*
 * A reusable per-element execution context that holds the object, element and parent run spaces,
 * plus a reference cache describing one table row target. The run's RunSpaceContextPool recycles
 * it: Initialize fills it on rent, ClearReferences empties it on return, and Dispose hands it
 * back. A using block around a rented context therefore returns it automatically. Trace and
 * diagnostic calls go to the first non-null run space among associated, parent and context
 * element.
 */
using System;
using AddInRegistry;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Tokens;
using AutoCompleteProviders;
using Engine;

namespace App.Tables {

internal sealed class ElementRunContext : IRunSpaceContext, ITraceSink, IDisposable {
#region "Private Variables"
	private SimulationRun run;
    /// <summary>
    /// Link to the next free context while pooled; null while rented.
    /// </summary>
    private ElementRunContext nextInPool;
    private ObjectRunSpace associatedObjectRunSpace;
    private ElementRunSpace contextElementRunSpace;
    private ObjectRunSpace parentObjectRunSpace;
    /// <summary>
    /// Created once per instance and reused across rentals; Initialize clears it rather than
    /// replacing it.
    /// </summary>
    private RefSetCache tableRowReferences;
#endregion

#region "Public Methods"
	/// <summary>
	/// Holds no run spaces yet, so Initialize must run before the context is used.
	/// </summary>
	public ElementRunContext(SimulationRun argRSC) {
		run = argRSC;
        tableRowReferences = new RefSetCache(run, null);
	}

	public void Initialize(ObjectRunSpace argObjectRunSpace, ElementRunSpace argElementRunSpace, ObjectRunSpace argParentObjectRunSpace, Table2 argTable, ObjectRunSpace argTargetObjectRunSpace, int argTableResultRowIndex) {
	    associatedObjectRunSpace = argObjectRunSpace;
	    contextElementRunSpace = argElementRunSpace;
	    parentObjectRunSpace = argParentObjectRunSpace;
        // Clearing first ensures a reused cache describes only this rental's row target.
        tableRowReferences.Clear();
		// The row index is cast to FenceSpec and passed along with this context.
		tableRowReferences.FormatFence(argTable, argTargetObjectRunSpace, (FenceSpec)argTableResultRowIndex, this);
	}

	#region "Runspace Methods"
        // Return next pointer in the pool.
        public ElementRunContext GetNextInPool() {
            return this.nextInPool;
        }

        // Set next pointer in the pool.
        public void SetNextInPool(ElementRunContext argNext) {
            this.nextInPool = argNext;
        }

        // Cleanup this instance (could be pooled and reused).
        internal void ClearReferences() {
            // tableRowReferences is left untouched here until the next Initialize clears it.
            this.associatedObjectRunSpace = null;
            this.contextElementRunSpace = null;
            this.parentObjectRunSpace = null;
            this.nextInPool = null;
        }
        #endregion

	public ObjectRunSpace AssociatedObjectRunSpace
    {
        get
        {
		    return this.associatedObjectRunSpace;
        }
    }

	/// <summary>
	/// Null when the context element is not an ObjectRunSpace.
	/// </summary>
	public ObjectRunSpace GetRunSpaceFromContextElement() {
        return this.ContextElementRunSpace as ObjectRunSpace;
	}

	public ElementRunSpace ContextElementRunSpace
    {
        get
        {
		    return this.contextElementRunSpace;
        }
    }

	public ObjectRunSpace ParentObjectRunSpace
    {
        get
        {
		    return this.parentObjectRunSpace;
        }
    }

	public Element MyElementInstance
    {
        get
        {
            // Null when no associated object run space is set.
            return this.associatedObjectRunSpace?.Definition;
        }
    }

    public RefSetCache GetTableRowReferences()
    {
        return this.tableRowReferences;
    }
	#endregion

	#region "Run space hosting"
		// Return the object runspace for this context to use to configure and test tracing
		private ObjectRunSpace GetTraceRunSpace() {
      		// Returns null when all three run spaces are null, as after ClearReferences. Trace
      		// members must therefore be used only during a rental that set at least one of them.
      		return this.AssociatedObjectRunSpace ?? this.ParentObjectRunSpace ?? this.GetRunSpaceFromContextElement();
		}
    /// <summary>
    /// Every trace, warning and error member below forwards to the same chosen run space.
    /// </summary>
    public bool TraceFlag => GetTraceRunSpace().TraceFlag;

    public void traceMethod(TokenRunSpace argMethodKey, ExperimentPhase argDetails1, string argDetails2) =>
        GetTraceRunSpace().traceMethod(argMethodKey, argDetails1, argDetails2);

    public void traceMethod(double argTimeStamp, TokenRunSpace argMethodKey, ExperimentPhase argDetails1, string argDetails2) =>
        GetTraceRunSpace().traceMethod(argTimeStamp, argMethodKey, argDetails1, argDetails2);

    public void runtimeWarningHandler(ObjectRunSpace argRunSpaceToLogTo, RuntimeWarning argMessage, TokenRunSpace argWarningKey, string argMessageDetails1, string argMessageDetails2, string argMessageDetails3) =>
        GetTraceRunSpace().runtimeWarningHandler(argRunSpaceToLogTo, argMessage, argWarningKey, argMessageDetails1, argMessageDetails2, argMessageDetails3);

    public void runtimeWarningHandler(ObjectRunSpace argRunSpaceToLogTo, RuntimeWarning argMessage, double argTimeStamp, TokenRunSpace argWarningKey, string argMessageDetails1, string argMessageDetails2, string argMessageDetails3) =>
        GetTraceRunSpace().runtimeWarningHandler(argRunSpaceToLogTo, argMessage, argTimeStamp, argWarningKey, argMessageDetails1, argMessageDetails2, argMessageDetails3);

    public void runtimeErrorHandler(IRunSpaceContext argRIE, ObjectInstance argSeverity, PropertyInstance argErrorType, string argMessage, ElementRunSpace foreignElementRunSpace) =>
        GetTraceRunSpace().runtimeErrorHandler(argRIE, argSeverity, argErrorType, argMessage, foreignElementRunSpace);

    public void runtimeErrorHandler(double argTimeStamp, IRunSpaceContext argRIE, ObjectInstance argSeverity, PropertyInstance argErrorType, string argMessage, ElementRunSpace foreignElementRunSpace) =>
        GetTraceRunSpace().runtimeErrorHandler(argTimeStamp, argRIE, argSeverity, argErrorType, argMessage, foreignElementRunSpace);

		#region "IDisposable Members"
			// Return this context to the pool.
			public void Dispose() {
			    // Return clears the run spaces and pushes this onto the pool, so the context must
			    // be disposed once per rental and not used afterwards.
			    run.GetRunSpaceContextPool().Return(this);
			}
			#endregion

		#endregion
}
}
