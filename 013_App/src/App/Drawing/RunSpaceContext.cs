/*
 * Wraps an associated object run space as a run-space context. Tracing, runtime warnings and
 * runtime errors are passed on to that object; the overloads without a time argument first read a
 * time from its time source. The context element and the parent are found through fallbacks. A
 * table-row reference cache is built once in the constructor and handed out unchanged.
 */
namespace App.Drawing
{
	using App.Definitions;
	using App.Diagnostics;
	using App.Elements;
	using App.Facility;
	using App.Model;
	using App.Tokens;
	using AgentModel;
	using AutoCompleteProviders;
	using Engine;

	internal class RunSpaceContext : IRunSpaceContext, ITraceSink
	{
		private readonly ObjectRunSpace associatedObject;
		private readonly ObjectRunSpace parentObject;
		private readonly ObjectRunSpace contextObject;
		private readonly RefSetCache tableRowReferences;

		/// <summary>
		/// Only the associated object is required; parent and context default to null and change
		/// what the two lookup properties fall back to.
		/// </summary>
		public RunSpaceContext(ObjectRunSpace associated, ObjectRunSpace parent = null, ObjectRunSpace context = null)
		{
			associatedObject = associated;
			parentObject = parent;
			contextObject = context;
			// When the associated object is null, the null-conditional call gives the cache a null
			// context instead of throwing.
			tableRowReferences = new RefSetCache(((ElementRunSpace)associatedObject)?.GetRunSpaceContext(), null);
		}

		/// <summary>
		/// Lookup order: an explicit context object wins. Otherwise, an agent that is a population
		/// member takes the parent run space of the object reached from its hierarchical display
		/// name. Any other associated object yields its own parent run space. With neither object
		/// present the result is null.
		/// </summary>
		public ElementRunSpace ContextElementRunSpace
		{
			get
			{
				if (contextObject != null)
				{
					return contextObject;
				}

				if (associatedObject != null)
				{
					var agent = associatedObject as Agent2;
					if (agent != null && agent.IsAgentPopulationMember)
					{
						return agent.GetHierarchicalDisplayName().A().ParentObjectRunSpace2;
					}

					return associatedObject.ParentObjectRunSpace2;
				}

				return null;
			}
		}

		public ObjectRunSpace AssociatedObjectRunSpace => associatedObject;

		/// <summary>
		/// Falls back to the associated object when no parent was given.
		/// </summary>
		public ObjectRunSpace ParentObjectRunSpace => parentObject ?? associatedObject;

		public Element MyElementInstance => null;

		public RefSetCache GetTableRowReferences()
		{
			return tableRowReferences;
		}

		/// <summary>
		/// This and every trace, warning and error member read the associated object, so they throw
		/// NullReferenceException if it is null.
		/// </summary>
		public bool TraceFlag => associatedObject.TraceFlag;

		/// <summary>
		/// Stamps the message with the value from the associated object's time source and defers to
		/// the timed overload, so both overloads end in the same call.
		/// </summary>
		public void traceMethod(TokenRunSpace token, ExperimentPhase phase, string message)
		{
			traceMethod(associatedObject.GetTimeSource().d(), token, phase, message);
		}

		public void traceMethod(double time, TokenRunSpace token, ExperimentPhase phase, string message)
		{
			associatedObject.traceMethod(time, token, phase, message);
		}

		public void runtimeWarningHandler(ObjectRunSpace source, RuntimeWarning warning, TokenRunSpace token,
			string message, string detail, string context)
		{
			runtimeWarningHandler(source, warning, associatedObject.GetTimeSource().d(), token, message, detail, context);
		}

		public void runtimeWarningHandler(ObjectRunSpace source, RuntimeWarning warning, double time, TokenRunSpace token,
			string message, string detail, string context)
		{
			associatedObject.runtimeWarningHandler(source, warning, time, token, message, detail, context);
		}

		public void runtimeErrorHandler(IRunSpaceContext context, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace)
		{
			runtimeErrorHandler(associatedObject.GetTimeSource().d(), context, instance, property, message, foreignElementRunSpace);
		}

		public void runtimeErrorHandler(double time, IRunSpaceContext context, ObjectInstance instance, PropertyInstance property, string message, ElementRunSpace foreignElementRunSpace)
		{
			associatedObject.runtimeErrorHandler(time, context, instance, property, message, foreignElementRunSpace);
		}
	}
}
