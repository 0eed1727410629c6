/*
 * Pushes the element that a bare object-definition name refers to. That is the token's associated
 * object if it passes the definition check, and otherwise the context element if that passes. If
 * neither passes, the error message is built from whichever candidate failed, or a generic message
 * is used when neither candidate exists. A null element value is then pushed, so the stack still
 * grows by one.
 */
using System;
using AgentStatistics;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.ModelHelper;
using AutoCompleteProviders;
using Engine;
using PropertyGrid;

namespace Targets
{
	internal class ObjectContextInstruction : ExpressionNode
	{
		private readonly FacilityModel definition;
		private readonly IDefinitionLookup referenceNameProvider;
		private readonly bool referenceOnly;

		public ObjectContextInstruction( FacilityModel definition, IDefinitionLookup referenceNameProvider, int level, bool refOnly = false )
		{
			this.definition = definition;
			this.referenceOnly = refOnly;
			this.referenceNameProvider = referenceNameProvider;
			// Precedence scales with the nesting level, so level 2 gives 20.
			this.SetPrecedence( 10 * level );
			this.SetStackEffect( 1 );
		}

		public override Handle Execute( ObjectRunSpace objectRunSpace, IRunSpaceContext runSpaceContext, ElementRunSpace elementRunSpace, ElementRunSpace contextElement, ref int stackPointer, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitSubType, UnitConversionsSet unitConversions, bool isEquationEvaluation, IRuleReporter errorReporter )
		{
			ObjectRunSpace associated_object = null;
			if( runSpaceContext != null )
				associated_object = runSpaceContext.AssociatedObjectRunSpace;

			ElementRunSpace graphicalContext = null;
			if( runSpaceContext != null )
				graphicalContext = runSpaceContext.ContextElementRunSpace;

			// error1 and error2 stay null while their candidate is absent, and become empty once a
			// candidate exists but fails the check. This tells the branches below which candidates
			// can supply an error message.
			string error1 = null;

			//If we have an associated_object, use that
			if( associated_object != null )
			{
				if( DefinitionMatcher.A( associated_object, this.definition, false, ref error1 ) )
				{
					valueStack[stackPointer++] = new ExpressionValue( ( ElementRunSpace )associated_object );
					return Handle.Zero;
				}

				error1 = string.Empty;
			}

			string error2 = null;
			bool isRef = false;

			//Otherwise, use the graphical context if possible
			if( graphicalContext != null )
			{
				// This overload also sets isRef, which later decides whether the context element's
				// error takes priority over the associated object's.
				if( DefinitionMatcher.A( graphicalContext, this.definition, false, ref error2, out isRef ) )
				{
					valueStack[stackPointer++] = new ExpressionValue( graphicalContext );
					return Handle.Zero;
				}

				error2 = string.Empty;
			}

			//If an error was encountered, re-evaluate using the appropriate obj_ref to create the error message
			if( error2 != null && isRef )
			{
				// A failed context-element check that set isRef takes priority over the associated
				// object.
				DefinitionMatcher.A( graphicalContext, this.definition, true, ref error2 );
				errorReporter.ReportError( error2, runSpaceContext, objectRunSpace, contextElement );
			}
			else if( error1 != null )
			{
				DefinitionMatcher.A( associated_object, this.definition, true, ref error1 );
				errorReporter.ReportError( error1, runSpaceContext, objectRunSpace, contextElement );
			}
			else if( error2 != null && !isRef )
			{
				// Reached only when the context element failed without isRef and no associated
				// object was present.
				DefinitionMatcher.A( graphicalContext, this.definition, true, ref error2 );
				errorReporter.ReportError( error2, runSpaceContext, objectRunSpace, contextElement );
			}
			else
				errorReporter.ReportError( "No associated or context object are attached to the active token", runSpaceContext, objectRunSpace, contextElement );

			// Pushed on every failure path so that the declared stack effect of +1 holds.
			valueStack[stackPointer++] = new ExpressionValue( ( ElementRunSpace )null );

			return Handle.Zero;
		}

		public override bool MakesObjectDefinitionReference( FacilityModel definition )
		{
			return this.definition == definition;
		}

		public override void CollectReferencedObjects( IReferenceCollector collector )
		{
			collector.ObjectReferenced( this.definition );
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}

		public override EvalCursor Scope => EvalCursor.FromSourceNode( this.definition );

		public override string ToInfixString( Func<string> popFunc, ExpressionNode parentNode )
		{
			// A node built with refOnly renders as empty text; otherwise it renders as the
			// provider's reference name for the definition.
			return this.referenceOnly ? string.Empty : this.referenceNameProvider.GetReferenceNameForDefinition( this.definition );
		}
	}
}
