/*
 * Pushes the current token's run space for an expression that names a token definition, taking the
 * token from runSpaceContext. A context that is not a TokenRunSpace, a null HXo on the definition,
 * or a failed definition comparison is reported as an error. A value is pushed in every case.
 */
using System;
using AddInContexts;
using App.Bindings;
using App.Elements;
using App.Facility;
using App.ModelHelper;
using App.Tokens;
using AutoCompleteProviders;
using Engine;
using Dorvetec.DorvetecEnums;

namespace Targets
{
	internal class TokenReferenceInstruction : ExpressionNode
	{
		private readonly TokenDefinition tokenDefinition;

		public TokenReferenceInstruction( TokenDefinition tokenDefinition, int level )
		{
			this.tokenDefinition = tokenDefinition;
			this.SetPrecedence( 10 * level );
			// Precedence is ten times the nesting level, and the node adds one stack value.
			this.SetStackEffect( 1 );
		}

		public override Handle Execute( ObjectRunSpace objectRunSpace, IRunSpaceContext runSpaceContext, ElementRunSpace elementRunSpace, ElementRunSpace contextElement, ref int stackPointer, ExpressionValue[] valueStack, UnitType unitType, int unitSubType, UnitConversionsSet unitConversions, bool isEquationEvaluation, IRuleReporter errorReporter )
		{
			var token = runSpaceContext as TokenRunSpace;
			if( token == null || this.tokenDefinition.HXo == null || token.MyElementInstance.dVy != this.tokenDefinition && this.tokenDefinition != TokenDefinition.Resolve( this.tokenDefinition.HXo ) )
				errorReporter.ReportError( ResourceStrings.aHf(), runSpaceContext, objectRunSpace, contextElement );

			// Pushed even after an error to keep the +1 stack effect; with no token context it is
			// a null element value.
			valueStack[stackPointer++] = new ExpressionValue( ( ElementRunSpace )token );

			return Handle.Zero;
		}

		public override bool MakesTokenDefinitionReference( TokenDefinition tokenDefinition )
		{
			return this.tokenDefinition == tokenDefinition;
		}

		public override bool RequiresRunSpaceToEvaluate()
		{
			return true;
		}

		public override EvalCursor Scope => EvalCursor.FromSourceNode( this.tokenDefinition );

		public override string ToInfixString( Func<string> popFunc, ExpressionNode parentNode )
		{
			return this.tokenDefinition.Name;
		}
	}
}
