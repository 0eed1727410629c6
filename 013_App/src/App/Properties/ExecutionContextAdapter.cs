/*
 * Lets one object serve as run space context and trace sink on behalf of another. Element and
 * parent lookups answer with the context object, while tracing, warnings and errors go to the
 * associated object. Overloads without a time read the associated object's time source d() value
 * and then call the timed overload. No element instance or table row references are offered, and
 * both lookups return null.
 */
using GalteZa;
using App.Definitions;
using App.Diagnostics;
using App.Elements;
using App.Facility;
using App.Model;
using App.Tokens;
using AutoCompleteProviders;
using Engine;

namespace App.Properties
{
	class ExecutionContextAdapter : IRunSpaceContext, ITraceSink
	{
		private ObjectRunSpace contextObject;
		private ObjectRunSpace associatedObject;

		public ExecutionContextAdapter(ObjectRunSpace contextObject, ObjectRunSpace associatedObject)
		{
			this.contextObject = contextObject;
			this.associatedObject = associatedObject;
		}

		public ElementRunSpace ContextElementRunSpace
		{
			get
			{
				return this.contextObject;
			}
		}

		public ObjectRunSpace AssociatedObjectRunSpace
		{
			get
			{
				return this.associatedObject;
			}
		}

		/// <summary>
		/// Like ContextElementRunSpace, this returns the context object, not the associated one.
		/// </summary>
		public ObjectRunSpace ParentObjectRunSpace
		{
			get
			{
				return this.contextObject;
			}
		}

		public Element MyElementInstance
		{
			get
			{
				return null;
			}
		}

		public RefSetCache GetTableRowReferences()
		{
			return null;
		}

		/// <summary>
		/// Whether tracing is on is decided by the associated object, not by the context object.
		/// </summary>
		public bool TraceFlag
		{
			get
			{
				return this.associatedObject.TraceFlag;
			}
		}

		/// <summary>
		/// The time stamp is taken from the associated object's time source at the moment of the
		/// call.
		/// </summary>
		public void traceMethod(TokenRunSpace token, ExperimentPhase phase, string message)
		{
			this.traceMethod(this.associatedObject.GetTimeSource().d(), token, phase, message);
		}

		public void traceMethod(double time, TokenRunSpace token, ExperimentPhase phase, string message)
		{
			this.associatedObject.traceMethod(time, token, phase, message);
		}

		public void runtimeWarningHandler(ObjectRunSpace objectRunSpace, RuntimeWarning warning, TokenRunSpace token, string category, string message, string details)
		{
			this.runtimeWarningHandler(objectRunSpace, warning, this.associatedObject.GetTimeSource().d(), token, category, message, details);
		}

		public void runtimeWarningHandler(ObjectRunSpace objectRunSpace, RuntimeWarning warning, double time, TokenRunSpace token, string category, string message, string details)
		{
			this.associatedObject.runtimeWarningHandler(objectRunSpace, warning, time, token, category, message, details);
		}

		public void runtimeErrorHandler(IRunSpaceContext context, ObjectInstance objectInstance, PropertyInstance propertyInstance, string message, ElementRunSpace foreignElementRunSpace)
		{
			this.runtimeErrorHandler(this.associatedObject.GetTimeSource().d(), context, objectInstance, propertyInstance, message, foreignElementRunSpace);
		}

		public void runtimeErrorHandler(double time, IRunSpaceContext context, ObjectInstance objectInstance, PropertyInstance propertyInstance, string message, ElementRunSpace foreignElementRunSpace)
		{
			this.associatedObject.runtimeErrorHandler(time, context, objectInstance, propertyInstance, message, foreignElementRunSpace);
		}
	}
}
