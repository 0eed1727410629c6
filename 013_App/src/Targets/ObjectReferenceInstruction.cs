/*
 * Resolves a qualified object reference against the evaluation's context element and pushes the
 * matching element. A transfer node may be redirected to the element it tracks, and a token may be
 * replaced by its ParentLink. Otherwise the context element itself must pass DefinitionMatcher.A.
 * Each branch pushes exactly one value: a null element when there is no context, and
 * ElementReferenceValue when the final check fails.
 */
using System;
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Elements;
using App.Facility;
using App.ModelHelper;
using App.Tokens;
using AutoCompleteProviders;
using Engine;
using PropertyGrid;

namespace Targets
{
	internal class ObjectReferenceInstruction : ExpressionNode
	{
		private readonly FacilityModel definition;
		private readonly bool isNodeDefinition;
		private readonly string name;
		private readonly IDefinitionLookup referenceNameProvider;

		public ObjectReferenceInstruction( FacilityModel definition, string name, IDefinitionLookup referenceNameProvider, int level )
		{
			this.definition = definition;
			// Node-object definitions skip the transfer-node redirection below.
			this.isNodeDefinition = definition is NodeObject;
			this.name = name;
			this.referenceNameProvider = referenceNameProvider;
			this.SetPrecedence( 10 * level );
			this.SetStackEffect( 1 );
		}

		public override Handle Execute( ObjectRunSpace objectRunSpace, IRunSpaceContext runSpaceContext, ElementRunSpace elementRunSpace, ElementRunSpace contextElement, ref int stackPointer, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int unitSubType, UnitConversionsSet unitConversions, bool isEquationEvaluation, IRuleReporter errorReporter )
		{
			if( contextElement == null )
			{
				errorReporter.ReportError( string.Format( ResourceStrings.MZ(), this.name ), runSpaceContext, objectRunSpace, contextElement );
				valueStack[stackPointer++] = new ExpressionValue( ( ElementRunSpace )null );
			}
			else
			{
				string error = null;

				if( contextElement is TransferNode transferNode && !this.isNodeDefinition )
				{
					var run = VariateStreamResolver.ResolveStreamSet( objectRunSpace, runSpaceContext );
					// With no resolved run, or with foreign-cast association off, the tracked
					// element is tried directly and pushed if it passes; if it fails, the checks
					// below run on the transfer node itself.
					if( run == null || !run.IsForeignCastAssociationEnabled() )
					{
						if( transferNode.IsTracked() != null && DefinitionMatcher.A( transferNode.IsTracked().A(), this.definition, false, ref error ) )
						{
							valueStack[stackPointer++] = new ExpressionValue( ( ElementRunSpace )transferNode.IsTracked().A() );
							return Handle.Zero;
						}
					}
					else if( transferNode.IsTracked() == null || transferNode.IsTracked().A() == null )
						errorReporter.ReportError( string.Format( ResourceStrings.MZ(), this.name ), runSpaceContext, objectRunSpace, contextElement );
					else
						contextElement = transferNode.IsTracked().A();
				}

				// With foreign-cast association on, a present tracked element has replaced
				// contextElement, so this token check and the final check apply to it; a token
				// whose ParentLink passes yields that parent.
				if( contextElement is TokenRunSpace token && DefinitionMatcher.A( ( ElementRunSpace )token.ParentLink, this.definition, false, ref error ) )
				{
					valueStack[stackPointer++] = new ExpressionValue( ( ElementRunSpace )token.ParentLink );
					return Handle.Zero;
				}

				// Only this last check passes true, and the error text it fills in is what gets
				// reported on failure.
				if( DefinitionMatcher.A( contextElement, this.definition, true, ref error ) )
					valueStack[stackPointer++] = new ExpressionValue( contextElement );
				else
				{
					errorReporter.ReportError( error, runSpaceContext, objectRunSpace, contextElement );
					// ElementReferenceValue keeps the stack effect at +1 after a failed match.
					valueStack[stackPointer++] = ExpressionValue.ElementReferenceValue;
				}
			}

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
			// Renders as name.referenceName, for example Truck.Vehicle.
			return $"{this.name}.{this.referenceNameProvider.GetReferenceNameForDefinition( this.definition )}";
		}
	}
}
