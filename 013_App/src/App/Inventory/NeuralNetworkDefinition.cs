/*
 * Declares the properties of the NeuralNetwork element type: a model name, repeated input
 * expressions, an untrained prediction, repeated save-inputs and save-actual triggers, an actual
 * value and a training key. It also exposes the IsTrained and PredictedValue functions.
 * NeuralNetworkElement binds those properties by position, so the order in which the constructor
 * adds them to Bw() and the order of the binding casts must match. Instances run as
 * NeuralNetworkRunSpace.
 */
using System;
using AddInContexts;
using AddInRegistry;
using AgentStatistics;
using App.Bindings;
using App.Collections;
using App.Elements;
using App.Experimentation;
using App.Facility;
using App.Model;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using AutoCompleteProviders;
using Engine;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;

namespace App.Inventory
{
	internal class NeuralNetworkDefinition : ElementDefinitionBase
	{
		public NeuralNetworkDefinition( ModelContext context ) : base( "NeuralNetwork", context )
		{
			n( ResourceStrings.it() );
			// Optional, with an empty default.
			StringProperty modelName = new StringProperty( "NeuralNetworkModelName" )
			{
				DisplayName = ResourceStrings.wy(), Description = ResourceStrings.wY(), CategoryName = ResourceStrings.cs(), DefaultString = String.Empty,
				RequiredValue = false
			};

			// Each row of this repeating group holds one input expression, and each input defaults
			// to "0.0".
			RepeatingPropertyDefinition inputOE = new RepeatingPropertyDefinition( "InputValueExpressions", this )
			{
				DisplayName = ResourceStrings.wX(), Description = ResourceStrings.ww(), CategoryName = ResourceStrings.cs(), RequiredValue = false
			};

			ExpressionPropertyDefinition inputE = new ExpressionPropertyDefinition( "InputValueExpression" )
			{
				DisplayName = ResourceStrings.wW(), Description = ResourceStrings.wv(), CategoryName = ResourceStrings.cs(), DefaultString = "0.0"
			};

			inputOE.ChildDefinitions.Add( inputE );

			// The default gives a uniform random value between 0 and 1, used as the untrained
			// prediction.
			ExpressionPropertyDefinition untrainedPred = new ExpressionPropertyDefinition( "UntrainedPredictedValueExpression" )
			{
				DisplayName = ResourceStrings.XH(), Description = ResourceStrings.Xg(), CategoryName = ResourceStrings.cs(),
				DefaultString = "Random.Uniform(0,1)"
			};

			// Each row pairs an event name with a condition; both are optional.
			RepeatingPropertyDefinition trainTriggerOE = new RepeatingPropertyDefinition( "SaveInputsTriggers", this )
			{
				DisplayName = ResourceStrings.XF(), Description = ResourceStrings.Xe(), CategoryName = ResourceStrings.dc(), RequiredValue = false
			};

			ElementEventDefinition trainTriggerName = new ElementEventDefinition( "SaveInputsTriggeringEventName" )
			{
				DisplayName = ResourceStrings.XE(), Description = ResourceStrings.Xd(), CategoryName = ResourceStrings.DV(), DefaultString = String.Empty,
				RequiredValue = false
			};

			ExpressionPropertyDefinition trainTriggerCondition = new ExpressionPropertyDefinition( "SaveInputsTriggerCondition" )
			{
				DisplayName = ResourceStrings.XD(), Description = ResourceStrings.Xc(), CategoryName = ResourceStrings.DV(), DefaultString = String.Empty,
				RequiredValue = false
			};

			trainTriggerOE.ChildDefinitions.Add( trainTriggerName );
			trainTriggerOE.ChildDefinitions.Add( trainTriggerCondition );

			// Same row layout as the save-inputs triggers: an event name and a condition.
			RepeatingPropertyDefinition trainKeyTriggerOE = new RepeatingPropertyDefinition( "SaveActualTriggers", this )
			{
				DisplayName = ResourceStrings.XC(), Description = ResourceStrings.Xb(), CategoryName = ResourceStrings.dc(), RequiredValue = false
			};

			ElementEventDefinition trainKeyTriggerName = new ElementEventDefinition( "SaveActualTriggeringEventName" )
			{
				DisplayName = ResourceStrings.XB(), Description = ResourceStrings.Xa(), CategoryName = ResourceStrings.Du(), DefaultString = String.Empty,
				RequiredValue = false
			};

			ExpressionPropertyDefinition trainKeyTriggerCondition = new ExpressionPropertyDefinition( "SaveActualTriggerCondition" )
			{
				DisplayName = ResourceStrings.XA(), Description = ResourceStrings.wz(), CategoryName = ResourceStrings.Du(), DefaultString = String.Empty,
				RequiredValue = false
			};

			trainKeyTriggerOE.ChildDefinitions.Add( trainKeyTriggerName );
			trainKeyTriggerOE.ChildDefinitions.Add( trainKeyTriggerCondition );

			ExpressionPropertyDefinition trainKeyE = new ExpressionPropertyDefinition( "ActualValueExpression" )
			{
				DisplayName = ResourceStrings.wV(), Description = ResourceStrings.wu(), CategoryName = ResourceStrings.dc(), DefaultString = "0.0"
			};

			ExpressionPropertyDefinition trainKeyExpressionE = new ExpressionPropertyDefinition( "TrainingKeyExpression" )
			{
				DisplayName = ResourceStrings.XG(), Description = ResourceStrings.Xf(), CategoryName = ResourceStrings.dc(), DefaultString = String.Empty,
				RequiredValue = false
			};

			// The seven top-level properties are added here in the same order that
			// BindPropertyInstanceReferences reads them.
			Bw().Add( modelName );
			Bw().Add( inputOE );
			Bw().Add( untrainedPred );
			Bw().Add( trainTriggerOE );
			Bw().Add( trainKeyTriggerOE );
			Bw().Add( trainKeyE );
			Bw().Add( trainKeyExpressionE );
		}

		/// <summary>
		/// Every instance created through this definition has private scope.
		/// </summary>
		public override ObjectInstance CreateInstance( String instanceName ) =>
			new NeuralNetworkElement( this, instanceName, ElementScope.Private );

		/// <summary>
		/// Looks up the NeuralNetworkDefinition registered for the context and casts the new
		/// instance to NeuralNetworkElement.
		/// </summary>
		public static NeuralNetworkElement Create( String instanceName, ModelContext context ) =>
			(NeuralNetworkElement)ElementDefinitionBase.a<NeuralNetworkDefinition>( context ).CreateInstance( instanceName );

		public override Type ElementType { get { return typeof( NeuralNetworkElement ); } }

		public override Type RunSpaceType { get { return typeof( NeuralNetworkRunSpace ); } }

		#region Function Library
		/// <summary>
		/// Returns 1 only when the run space has a network that reports trained; a missing network
		/// gives 0.
		/// </summary>
		[ElementFunction( "IsTrained" )]
		public static double IsTrained( ElementRunSpace runSpace, IRunSpaceContext context )
		{
			return ( ( (NeuralNetworkRunSpace)runSpace ).GetNetwork()?.IsTrained ?? false ) ? 1 : 0;
		}

		/// <summary>
		/// The first argument must be an object run space. When training is turned off, an error is
		/// reported but evaluation still goes ahead and its result is returned.
		/// </summary>
		[ElementFunction( "PredictedValue", new string[] { "object" } )]
		public static double PredictedValue( ElementRunSpace runSpace, IRunSpaceContext context, ExpressionValue[] argVals )
		{
			NeuralNetworkRunSpace entityCtx = (NeuralNetworkRunSpace)runSpace;
			ObjectRunSpace obj = (ObjectRunSpace)argVals[0].GetElement();
			if ( !NeuralTrainerConstants.EnableTraining )
			{
				ErrorReporter.Report( context, String.Format( ResourceStrings.lo(), entityCtx.HierarchicalName, obj.HierarchicalName ) );
			}
			return entityCtx.Evaluate( context, obj );
		}
		#endregion

	}

	internal class NeuralNetworkElement : Element
	{
		StringPropertyBase modelName;
		RepeatGroup inputValueExpressions;
		ExpressionProperty inputValueExpression;
		RepeatGroup saveInputsTriggers;
		RepeatGroup saveActualTriggers;
		ExpressionProperty actualValueExpression;
		ExpressionProperty trainingKeyExpression;

		#region Properties

		public StringPropertyBase ModelName() => modelName;

		void SetModelName( StringPropertyBase param ) => modelName = param;

		public RepeatGroup InputValueExpressions() => inputValueExpressions;

		void SetInputValueExpressions( RepeatGroup param ) => inputValueExpressions = param;

		public ExpressionProperty InputValueExpression() => inputValueExpression;

		void SetInputValueExpression( ExpressionProperty param ) => inputValueExpression = param;

		public RepeatGroup SaveInputsTriggers() => saveInputsTriggers;

		void SetSaveInputsTriggers( RepeatGroup param ) => saveInputsTriggers = param;

		public RepeatGroup SaveActualTriggers() => saveActualTriggers;

		void SetSaveActualTriggers( RepeatGroup param ) => saveActualTriggers = param;

		public ExpressionProperty ActualValueExpression() => actualValueExpression;

		void SetActualValueExpression( ExpressionProperty param ) => actualValueExpression = param;

		public ExpressionProperty TrainingKeyExpression() => trainingKeyExpression;

		void SetTrainingKeyExpression( ExpressionProperty param ) => trainingKeyExpression = param;

		#endregion

		public NeuralNetworkElement( NeuralNetworkDefinition eDef, String instanceName, ElementScope scope ) : base( eDef, instanceName, scope ) { }

		/// <summary>
		/// Reads seven consecutive slots after those the base class binds. Each cast matches the
		/// kind of property added in the definition constructor, in the same order, and the index
		/// returned is one past the last slot read.
		/// </summary>
		protected override int BindPropertyInstanceReferences( int nIndex )
		{
			nIndex = base.BindPropertyInstanceReferences( nIndex );
			SetModelName( (StringPropertyBase)propertyGroup[nIndex++] );
			SetInputValueExpressions( (RepeatGroup)propertyGroup[nIndex++] );
			SetInputValueExpression( (ExpressionProperty)propertyGroup[nIndex++] );
			SetSaveInputsTriggers( (RepeatGroup)propertyGroup[nIndex++] );
			SetSaveActualTriggers( (RepeatGroup)propertyGroup[nIndex++] );
			SetActualValueExpression( (ExpressionProperty)propertyGroup[nIndex++] );
			SetTrainingKeyExpression( (ExpressionProperty)propertyGroup[nIndex++] );
			return nIndex;
		}

		/// <summary>
		/// Each element gets its own NeuralNetworkRunSpace, matching RunSpaceType in the
		/// definition.
		/// </summary>
		public override ElementRunSpace CreateElementRunSpace( ObjectRunSpace parent, SimulationRun run )
		{
			return new NeuralNetworkRunSpace( parent, run, this );
		}

		public override int IconIndex { get { return 25; } }
	}
}
