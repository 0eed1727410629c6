/*
 * Defines the Activity element type. Its constructor builds fourteen property definitions, ties
 * the duration and material properties to enum switches, and registers them in a fixed order that
 * ActivityElement's binding code follows. GetPropertyForLoad maps two property names from older
 * files onto their current definitions, and CreateInstance and Create produce ActivityElement
 * instances. The static element functions are called with an ActivityRunSpace and an entity
 * argument. Each finds this run space's step number inside its current batch, then reads expected
 * or actual durations and batch counts from the batch results or from the entity's own
 * NeedsDefaultCostCenter object, and returns NaN without a TravelingEntity argument or a current
 * batch.
 */
using System;
using AddInContexts;
using AgentStatistics;
using App.Bindings;
using App.Containers;
using App.Elements;
using App.Expressions2;
using App.Model;
using App.Properties;
using App.Storage;
using App.Tables;
using AutoCompleteProviders;
using Csv;
using Engine;
using Dorvetec.Containers;
using Dorvetec.Utils;

namespace App.Inventory
{
	[Deprecated]
	internal class ActivityDefinition : ElementDefinitionBase
	{
		/// <summary>
		/// DurationType, MaterialConsumptionType and MaterialProductionType act as switches: the
		/// properties built after each one point at it through SwitchProperty, and the value given
		/// to SetSwitchValue picks the enum value under which that property applies.
		/// </summary>
		public ActivityDefinition( ModelContext modelContext )
			: base( "Activity", modelContext )
		{
			SetDescription( ResourceStrings.ActivityDescription() );

			// Defaulting to Specific means a new activity uses the plain Duration expression;
			// ActivityRunSpace.Initialize reads this enum once per run and GetDuration dispatches
			// on that cached value.
			EnumPropertyDefinition durationTypeDef = new EnumPropertyDefinition( "DurationType", typeof( Dorvetec.DorvetecEnums.DurationType ) )
			{
				DisplayName = ResourceStrings.DurationTypeDisplayName(),
				Description = ResourceStrings.DurationTypeDescription(),
				CategoryName = ResourceStrings.ProcessLogicCategoryName(),
				DefaultString = Dorvetec.DorvetecEnums.DurationType.Specific.ToString()
			};

			ExpressionPropertyDefinition durationDef = new ExpressionPropertyDefinition( "Duration" )
			{
				DisplayName = ResourceStrings.DurationDisplayName(),
				Description = ResourceStrings.DurationDescription(),
				CategoryName = ResourceStrings.ProcessLogicCategoryName(),
				DefaultString = "0.0",
				SwitchProperty = durationTypeDef
			};
			// Switch value 0 is the specific duration type, so Duration is the property that
			// ActivityRunSpace.GetSpecificDuration evaluates.
			durationDef.SetSwitchValue( 0 );
			durationDef.SetUnitType( NumericPropertyDefinition.NumericPropertyUnitType.Time );

			ExpressionPropertyDefinition comparisonExpressionDef = new ExpressionPropertyDefinition( "ComparisonExpression" )
			{
				DisplayName = ResourceStrings.ComparisonExpressionDisplayName(),
				Description = ResourceStrings.ComparisonExpressionDescription(),
				CategoryName = ResourceStrings.ProcessLogicCategoryName(),
				DefaultString = "0.0",
				SwitchProperty = durationTypeDef
			};
			comparisonExpressionDef.SetSwitchValue( 0 );
			// With NotEqual, the comparison expression shows for every duration type but the
			// specific one (switch value 0): the same/different pair and the changeover matrix
			// compare its values.
			comparisonExpressionDef.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;

			ExpressionPropertyDefinition durationIfSameDef = new ExpressionPropertyDefinition( "DurationIfSame" )
			{
				DisplayName = ResourceStrings.DurationIfSameDisplayName(),
				Description = ResourceStrings.DurationIfSameDescription(),
				CategoryName = ResourceStrings.ProcessLogicCategoryName(),
				SwitchProperty = durationTypeDef
			};
			// DurationIfSame and DurationIfDifferent share switch value 1;
			// ActivityRunSpace.GetSameOrDifferentDuration evaluates exactly one of them, depending
			// on whether the processor's current and last values differ.
			durationIfSameDef.SetSwitchValue( 1 );
			durationIfSameDef.DefaultString = "0.0";
			durationIfSameDef.SetUnitType( NumericPropertyDefinition.NumericPropertyUnitType.Time );

			ExpressionPropertyDefinition durationIfDifferentDef = new ExpressionPropertyDefinition( "DurationIfDifferent" )
			{
				DisplayName = ResourceStrings.DurationIfDifferentDisplayName(),
				Description = ResourceStrings.DurationIfDifferentDescription(),
				CategoryName = ResourceStrings.ProcessLogicCategoryName(),
				SwitchProperty = durationTypeDef
			};
			durationIfDifferentDef.SetSwitchValue( 1 );
			durationIfDifferentDef.DefaultString = "0.0";
			durationIfDifferentDef.SetUnitType( NumericPropertyDefinition.NumericPropertyUnitType.Time );

			ChangeoverMatrixPropertyDefinition changeoverResourceDef = new ChangeoverMatrixPropertyDefinition( "ChangeoverMatrix" )
			{
				DisplayName = ResourceStrings.ChangeoverMatrixDisplayName(),
				Description = ResourceStrings.ChangeoverMatrixDescription(),
				CategoryName = ResourceStrings.ProcessLogicCategoryName(),
				SwitchProperty = durationTypeDef
			};
			// Switch value 2 gives the matrix its own duration type; the empty default and
			// RequiredValue false let a model leave it unset, and GetChangeoverDuration then
			// yields 0 because no matrix was resolved.
			changeoverResourceDef.SetSwitchValue( 2 );
			changeoverResourceDef.DefaultString = string.Empty;
			changeoverResourceDef.RequiredValue = false;

			// BatchSize may stay empty; ActivityRunSpace.GetBatchCount uses it only when it
			// evaluates to a non-zero value and otherwise falls back to the processor's segment or
			// batch container.
			ExpressionPropertyDefinition batchSizeInputDef = new ExpressionPropertyDefinition( "BatchSize" )
			{
				DisplayName = ResourceStrings.BatchSizeDisplayName(),
				Description = ResourceStrings.BatchSizeDescription(),
				CategoryName = ResourceStrings.MaterialsCategoryName(),
				DefaultString = string.Empty,
				RequiredValue = false
			};

			EnumPropertyDefinition consumedMaterialTypeBasedOnDef = new EnumPropertyDefinition( "MaterialConsumptionType", typeof( Dorvetec.DorvetecEnums.MaterialOptions ) )
			{
				DisplayName = ResourceStrings.MaterialConsumptionTypeDisplayName(),
				Description = ResourceStrings.MaterialConsumptionTypeDescription(),
				CategoryName = ResourceStrings.MaterialsCategoryName(),
				DefaultString = Dorvetec.DorvetecEnums.MaterialOptions.None.ToString()
			};

			// ParentProperty nests the name under MaterialConsumptionType, and the switch with
			// Equal ties it to value 0 of that enum; the quantity below and the produced pair
			// repeat the same pattern.
			ElementReferenceProperty consumedMaterialMaterialDef = new ElementReferenceProperty( "ConsumedMaterialName", typeof( InventoryElement3 ) )
		   {
				DisplayName = ResourceStrings.ConsumedMaterialNameDisplayName(),
				Description = ResourceStrings.ConsumedMaterialNameDescription(),
				ParentProperty = consumedMaterialTypeBasedOnDef,
				RequiredValue = false,
				SwitchProperty = consumedMaterialTypeBasedOnDef
			};
			consumedMaterialMaterialDef.SetSwitchValue( 0 );
			consumedMaterialMaterialDef.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
			consumedMaterialMaterialDef.DefaultString = string.Empty;

			ExpressionPropertyDefinition consumedMaterialQuantityDef = new ExpressionPropertyDefinition( "ConsumedMaterialQuantity" )
			{
				DisplayName = ResourceStrings.ConsumedMaterialQuantityDisplayName(),
				Description = ResourceStrings.ConsumedMaterialQuantityDescription(),
				ParentProperty = consumedMaterialTypeBasedOnDef,
				RequiredValue = false,
				DefaultString = "1.0",
				SwitchProperty = consumedMaterialTypeBasedOnDef
			};
			consumedMaterialQuantityDef.SetSwitchValue( 0 );
			consumedMaterialQuantityDef.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;

			EnumPropertyDefinition producedMaterialTypeBasedOnDef = new EnumPropertyDefinition( "MaterialProductionType", typeof( Dorvetec.DorvetecEnums.MaterialOptions ) )
			{
				DisplayName = ResourceStrings.MaterialProductionTypeDisplayName(),
				Description = ResourceStrings.MaterialProductionTypeDescription(),
				CategoryName = ResourceStrings.MaterialsCategoryName(),
				DefaultString = Dorvetec.DorvetecEnums.MaterialOptions.None.ToString()
			};

			ElementReferenceProperty producedMaterialMaterialDef = new ElementReferenceProperty( "ProducedMaterialName", typeof( InventoryElement3 ) )
			{
				DisplayName = ResourceStrings.ProducedMaterialNameDisplayName(),
				Description = ResourceStrings.ProducedMaterialNameDescription(),
				ParentProperty = producedMaterialTypeBasedOnDef,
				RequiredValue = false,
				SwitchProperty = producedMaterialTypeBasedOnDef
			};
			producedMaterialMaterialDef.SetSwitchValue( 0 );
			producedMaterialMaterialDef.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
			producedMaterialMaterialDef.DefaultString = string.Empty;

			ExpressionPropertyDefinition producedMaterialQuantityDef = new ExpressionPropertyDefinition( "ProducedMaterialQuantity" )
			{
				DisplayName = ResourceStrings.ProducedMaterialQuantityDisplayName(),
				Description = ResourceStrings.ProducedMaterialQuantityDescription(),
				ParentProperty = producedMaterialTypeBasedOnDef,
				RequiredValue = false,
				DefaultString = "1.0",
				SwitchProperty = producedMaterialTypeBasedOnDef
			};
			producedMaterialQuantityDef.SetSwitchValue( 0 );
			producedMaterialQuantityDef.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;

			// ResourceUsageCostRate defaults to 0.0; ActivityRunSpace.Initialize turns cost
			// calculation on only when this property is not empty, and ComputeResourceUsageCost
			// warns on a negative rate but still returns it.
			ExpressionPropertyDefinition resourceUsageCostRateDef = new ExpressionPropertyDefinition( "ResourceUsageCostRate" )
			{
				DisplayName = ResourceStrings.ResourceUsageCostRateDisplayName(),
				Description = ResourceStrings.ResourceUsageCostRateDescription(),
				CategoryName = ResourceStrings.FinancialsCategoryName(),
				DefaultString = "0.0"
			};
			resourceUsageCostRateDef.SetUnitType( NumericPropertyDefinition.NumericPropertyUnitType.CurrencyPerTimeUnit );

			// ActivityElement.BindPropertyInstanceReferences casts the property group entries in
			// exactly this order, starting after the base's entries, so adding, removing or
			// reordering a definition here needs the same change there or its casts fail.
			GetPropertyDefinitions().Add( durationTypeDef );
			GetPropertyDefinitions().Add( durationDef );
			GetPropertyDefinitions().Add( comparisonExpressionDef );
			GetPropertyDefinitions().Add( durationIfSameDef );
			GetPropertyDefinitions().Add( durationIfDifferentDef );
			GetPropertyDefinitions().Add( changeoverResourceDef );
			GetPropertyDefinitions().Add( batchSizeInputDef );
			GetPropertyDefinitions().Add( consumedMaterialTypeBasedOnDef );
			GetPropertyDefinitions().Add( consumedMaterialMaterialDef );
			GetPropertyDefinitions().Add( consumedMaterialQuantityDef );
			GetPropertyDefinitions().Add( producedMaterialTypeBasedOnDef );
			GetPropertyDefinitions().Add( producedMaterialMaterialDef );
			GetPropertyDefinitions().Add( producedMaterialQuantityDef );
			GetPropertyDefinitions().Add( resourceUsageCostRateDef );
		}

		/// <summary>
		/// Example: a file of version 50 that stores ConsumedQuantity gets the
		/// ConsumedMaterialQuantity definition; from version 51 on, and for every other name, the
		/// base lookup decides.
		/// </summary>
		public override PropertyDefinition GetPropertyForLoad( string name, LoadContext loadContext )
		{
			// For backwards compatibility, check for old names, when we didn't append the material name.
			if ( loadContext.GetFileVersion() < 51 )
			{
				if ( NameComparer.AreEqual( name, "ConsumedQuantity" ) ) { return GetPropertyDefinitions().Find( "ConsumedMaterialQuantity", RuleOrigin.Default ); }
				if ( NameComparer.AreEqual( name, "ProducedQuantity" ) ) { return GetPropertyDefinitions().Find( "ProducedMaterialQuantity", RuleOrigin.Default ); }
			}
			return base.GetPropertyForLoad( name, loadContext );
		}

		/// <summary>
		/// Every instance created through this definition gets Private scope.
		/// </summary>
		public override ObjectInstance CreateInstance( string name )
		{
			return new ActivityElement( this, name, Dorvetec.DorvetecEnums.ElementScope.Private );
		}

		public static ActivityElement Create( string name, ModelContext modelContext )
		{
			// Create uses the definition cached for the model context instead of building a new
			// one; the cast holds because CreateInstance returns an ActivityElement.
			return ( ActivityElement )ElementDefinitionBase.GetCachedDefinition( typeof( ActivityDefinition ), modelContext ).CreateInstance( name );
		}

		public override Type ElementType => typeof( ActivityElement );

		public override Type RunSpaceType => typeof( ActivityRunSpace );

		/// <summary>
		/// Expected duration of this activity's step alone, taken from the current batch's results:
		/// start and end step are both this activity's index.
		/// </summary>
		[ElementFunction( "ExpectedTotalDurationFor", new string[] { "entity" }, UnitType = Dorvetec.DorvetecEnums.UnitType.Time )]
		public static double ExpectedTotalDurationFor( ElementRunSpace elementRunSpace, IRunSpaceContext context, ExpressionValue[] arguments )
		{
			ActivityRunSpace runSpace = ( ActivityRunSpace )elementRunSpace;

			TravelingEntity entity = arguments[ 0 ].GetElement() as TravelingEntity;
			// An argument that is not a TravelingEntity, or an activity that is not inside a batch
			// right now, yields NaN.
			if( entity == null || runSpace.GetCurrentBatch() == null )
			{
				return double.NaN;
			}

			// Steps are numbered from 1 by position among the batch's child statistics: the third
			// child gives index 3, and a run space missing from that list gives 0.
			int index = runSpace.GetCurrentBatch().GetChildStatistics().IndexOf( runSpace ) + 1;

			return runSpace.GetCurrentBatch().GetResults().GetExpectedDuration( entity, false, index, index );
		}

		/// <summary>
		/// Number of batches this step needs for the entity's quantity: the count in process
		/// divided by this activity's batch size, rounded up.
		/// </summary>
		[ElementFunction( "NumberBatchesRequiredFor", new string[] { "entity" } )]
		public static double NumberBatchesRequiredFor( ElementRunSpace elementRunSpace, IRunSpaceContext context, ExpressionValue[] arguments )
		{
			ActivityRunSpace runSpace = ( ActivityRunSpace )elementRunSpace;

			TravelingEntity entity = arguments[ 0 ].GetElement() as TravelingEntity;
			if( entity == null || runSpace.GetCurrentBatch() == null )
			{
				return double.NaN;
			}

			// The proxy evaluates expressions for the entity with this activity's parent in both
			// parent slots; the using block disposes it on every return path, including the early
			// ones below.
			using( ElementRunSpaceProxy proxy = runSpace.GetRunSpaceContext().GetRunSpacePool().Acquire( entity, runSpace.ParentObjectRunSpace2, runSpace.ParentObjectRunSpace2, null ) )
			{
				int index = runSpace.GetCurrentBatch().GetChildStatistics().IndexOf( runSpace ) + 1;

				double numberInProcess;
				ItemProcessor processor;
				// When the entity's own NeedsDefaultCostCenter object belongs to this batch, its
				// processor and count in process are used; otherwise the batch results' processor
				// and the batch's evaluated count.
				if ( entity.NeedsDefaultCostCenter() != null && entity.NeedsDefaultCostCenter().GetBatchContainer() == runSpace.GetCurrentBatch() )
				{
					processor = entity.NeedsDefaultCostCenter().GetProcessor( index );
					// If the entity's step end is this step, the processor already holds its batch
					// count, which is returned without any division.
					if( entity.NeedsDefaultCostCenter().GetStepEnd() == index )
					{
						return processor.GetBatchCount();
					}

					numberInProcess = entity.NeedsDefaultCostCenter().GetNumberInProcess();
				}
				else
				{
					processor = runSpace.GetCurrentBatch().GetResults().GetProcessor( index );
					numberInProcess = runSpace.GetCurrentBatch().EvaluateCount( proxy, true );
				}

				double batchSize = runSpace.GetBatchCount( proxy, processor, true );
				// Example: 25 in process with a batch size of 10 gives Math.Ceiling(2.5) = 3. A
				// batch size of 0 or less returns 0, so the division never runs with a zero or
				// negative divisor.
				if( batchSize > 0.0 )
				{
					return Math.Ceiling( numberInProcess / batchSize );
				}

				return 0;
			}
		}

		/// <summary>
		/// Current duration of this step, given only while the entity's NeedsDefaultCostCenter
		/// object is in this batch with its step end at this step; in every other case NaN.
		/// </summary>
		[ElementFunction( "CurrentBatchDurationFor", new string[] { "entity" }, UnitType = Dorvetec.DorvetecEnums.UnitType.Time )]
		public static double CurrentBatchDurationFor( ElementRunSpace elementRunSpace, IRunSpaceContext context, ExpressionValue[] arguments )
		{
			ActivityRunSpace runSpace = ( ActivityRunSpace )elementRunSpace;

			TravelingEntity entity = arguments[ 0 ].GetElement() as TravelingEntity;
			if( entity == null || runSpace.GetCurrentBatch() == null )
			{
				return double.NaN;
			}

			int index = runSpace.GetCurrentBatch().GetChildStatistics().IndexOf( runSpace ) + 1;
			if( entity.NeedsDefaultCostCenter() == null || entity.NeedsDefaultCostCenter().GetBatchContainer() != runSpace.GetCurrentBatch() || entity.NeedsDefaultCostCenter().GetStepEnd() != index )
			{
				return double.NaN;
			}

			return entity.NeedsDefaultCostCenter().GetProcessor( index ).ComputeActivityTime();
		}

		/// <summary>
		/// Alias registered as deprecated; returns exactly what NumberBatchesRequiredFor returns.
		/// </summary>
		[DeprecatedElementFunction( "BatchesRequiredFor", new string[] { "entity" } )]
		public static double BatchesRequiredFor( ElementRunSpace elementRunSpace, IRunSpaceContext context, ExpressionValue[] arguments )
		{
			return NumberBatchesRequiredFor( elementRunSpace, context, arguments );
		}

		/// <summary>
		/// Falls through three sources: outside this batch, the batch results' expected duration;
		/// at this step, the processor's computed activity time; at any other step, the expected
		/// duration from the entity's NeedsDefaultCostCenter object.
		/// </summary>
		[DeprecatedElementFunction( "ActualDurationFor", new string[] { "entity" }, UnitType = Dorvetec.DorvetecEnums.UnitType.Time )]
		public static double ActualDurationFor( ElementRunSpace elementRunSpace, IRunSpaceContext context, ExpressionValue[] arguments )
		{
			ActivityRunSpace runSpace = ( ActivityRunSpace )elementRunSpace;

			TravelingEntity entity = arguments[ 0 ].GetElement() as TravelingEntity;
			if( entity == null || runSpace.GetCurrentBatch() == null )
			{
				return double.NaN;
			}

			int index = runSpace.GetCurrentBatch().GetChildStatistics().IndexOf( runSpace ) + 1;

			if( entity.NeedsDefaultCostCenter() == null || entity.NeedsDefaultCostCenter().GetBatchContainer() != runSpace.GetCurrentBatch() )
			{
				return runSpace.GetCurrentBatch().GetResults().GetExpectedDuration( entity, false, index, index );
			}

			if( entity.NeedsDefaultCostCenter().GetStepEnd() == index )
			{
				return entity.NeedsDefaultCostCenter().GetProcessor( index ).ComputeActivityTime();
			}

			return entity.NeedsDefaultCostCenter().GetExpectedDuration( entity, false, index, index );
		}
	}
}
