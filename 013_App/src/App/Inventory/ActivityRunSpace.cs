/*
 * Carries the per-run state of one activity. Initialize caches the duration type, resolves the
 * changeover matrix when needed, resets the cached duration and records whether a resource usage
 * cost rate is set, and later calls read those cached values. GetDuration picks one of three
 * duration rules, and GetBatchCount resolves the batch size through a chain of fallbacks. The
 * current batch is set from outside, read by the ActivityDefinition functions and dropped again by
 * Clear.
 */
using System;
using AddInContexts;
using AddInRegistry;
using App.Bindings;
using App.Containers;
using App.Diagnostics;
using App.Elements;
using App.Expressions2;
using App.Facility;
using App.Tables;
using AutoCompleteProviders;
using ValueProviders;

namespace App.Inventory
{
	internal class ActivityRunSpace : ElementRunSpace
	{
		private ActivityElement state;
		/// <summary>
		/// True when ResourceUsageCostRate is not empty; both ComputeResourceUsageCost overloads
		/// return 0.0 while it is false.
		/// </summary>
		private bool durationCalculationSetting;
		private Dorvetec.DorvetecEnums.DurationType durationType;
		private ChangeoverMatrix2 changeoverMatrix;
		/// <summary>
		/// Backs GetCachedDuration and SetCachedDuration; Initialize resets it to NaN.
		/// </summary>
		private double extendedRunTimeForCriticalSection;
		private StatisticsContainerRunSpace currentBatch;

		public ActivityRunSpace( ObjectRunSpace parent, SimulationRun run, Element element )
			: base( parent, run, element )
		{
			state = Definition as ActivityElement;
		}

		/// <summary>
		/// Acquires its own proxy for the entity and disposes it, while the overload below reuses
		/// the caller's proxy. A negative rate is reported as a warning and still returned: -2
		/// comes back as -2.
		/// </summary>
		public double ComputeResourceUsageCost( TravelingEntity entity )
		{
			double result;
			if( durationCalculationSetting )
			{
				using ( ElementRunSpaceProxy proxy = this.GetRunSpaceContext().GetRunSpacePool().Acquire( entity, ParentObjectRunSpace2, ParentObjectRunSpace2, null ) )
				{
					double num = ( double )state.GetResourceUsageCostRate().GetReal( proxy, ParentObjectRunSpace2 );
					if( num < 0.0 )
					{
						ErrorReporter.Report( this, string.Format( ResourceStrings.NegativeResourceUsageCostRateWarning(), num, state.GetResourceUsageCostRate().GetSourceText() ) );
					}
					result = num;
				}
			}
			else
			{
				result = 0.0;
			}

			return result;
		}

		public double ComputeResourceUsageCost( TravelingEntity entity, ElementRunSpaceProxy proxy )
		{
			if( durationCalculationSetting )
			{
				double num = ( double )state.GetResourceUsageCostRate().GetReal( proxy, ParentObjectRunSpace2 );
				if( num < 0.0 )
				{
					ErrorReporter.Report( this, string.Format( ResourceStrings.NegativeResourceUsageCostRateWarning(), num, state.GetResourceUsageCostRate().GetSourceText() ) );
				}
				return num;
			}

			return 0.0;
		}

		public int GetBatchCount( IRunSpaceContext context, ItemProcessor processor, bool validate )
		{
			// Sources in order: a non-zero BatchSize expression, floored (7.8 gives 7, -1.5 gives
			// -2); otherwise the processor segment's own batch size; otherwise the batch
			// container's.
			if( state.GetBatchSize().Evaluate( context, ParentObjectRunSpace2 ) != 0.0 )
			{
				return ( int )Math.Floor( ( double )state.GetBatchSize().Evaluate( context, ParentObjectRunSpace2, validate ) );
			}

			if( processor.GetSegment().HasBatchSize() )
			{
				return processor.GetSegment().GetBatchSize();
			}

			return processor.GetSegment().GetBatchContainer().GetBatchSize( context, true );
		}

		public double GetCachedDuration()
		{
			return extendedRunTimeForCriticalSection;
		}

		public void SetCachedDuration( double duration )
		{
			extendedRunTimeForCriticalSection = duration;
		}

		public double GetComparisonDuration( IRunSpaceContext context, ItemProcessor processor, bool validate )
		{
			return ( double )state.GetComparisonExpression().Evaluate( context, ParentObjectRunSpace2, validate );
		}

		/// <summary>
		/// durationType is the value Initialize cached; any value outside the three cases gives 0.
		/// </summary>
		public double GetDuration( IRunSpaceContext context, ItemProcessor processor, bool validate )
		{
			switch( durationType )
			{
				case Dorvetec.DorvetecEnums.DurationType.Specific:
					return GetSpecificDuration( context, processor, validate );
				case Dorvetec.DorvetecEnums.DurationType.ChangeDependent:
					return GetSameOrDifferentDuration( context, processor, validate );
				case Dorvetec.DorvetecEnums.DurationType.SequenceDependent:
					return GetChangeoverDuration( context, processor, validate );
				default:
					return 0f;
			}
		}

		private double GetSpecificDuration( IRunSpaceContext context, ItemProcessor processor, bool validate )
		{
			return ( double )state.GetDuration().Evaluate( context, ParentObjectRunSpace2, validate );
		}

		private double GetSameOrDifferentDuration( IRunSpaceContext context, ItemProcessor processor, bool validate )
		{
			// If the processor's current and last values differ, DurationIfDifferent is used; if
			// they are equal, DurationIfSame.
			if( processor.GetDuration() != processor.GetLastDuration() )
			{
				return ( double )state.GetDurationIfDifferent().Evaluate( context, ParentObjectRunSpace2, validate );
			}

			return ( double )state.GetDurationIfSame().Evaluate( context, ParentObjectRunSpace2, validate );
		}

		private double GetChangeoverDuration( IRunSpaceContext context, ItemProcessor processor, bool validate )
		{
			// With no resolved matrix the changeover time is 0. The last and current values are
			// cast to int, which truncates toward zero, so 3.7 reads index 3.
			if ( changeoverMatrix == null ) { return 0; }

			return changeoverMatrix.ReadCellChecked( this, ( int )processor.GetLastDuration(), ( int )processor.GetDuration() );
		}

		public override void Initialize( bool ab, bool ac )
		{
			base.Initialize( ab, ac );
			// Only a call with ab true refreshes the cached values, and base.Initialize runs first
			// in every case.
			if( ab )
			{
				durationType = ( Dorvetec.DorvetecEnums.DurationType )state.GetDurationType().GetEnumValue( this, ParentObjectRunSpace2 );
				if( durationType == Dorvetec.DorvetecEnums.DurationType.SequenceDependent )
				{
					changeoverMatrix = ElementResolver.ResolveChangeoverMatrix( this, state.GetChangeoverMatrix() );
				}

				extendedRunTimeForCriticalSection = double.NaN;
				durationCalculationSetting = !state.GetResourceUsageCostRate().IsEmpty( this, ParentObjectRunSpace2 );
			}
		}

		public override void Clear( ResultKind kind )
		{
			// The current batch is forgotten before the base clears its results, so the
			// ActivityDefinition functions return NaN until SetCurrentBatch is called again.
			currentBatch = null;
			base.Clear( kind );
		}

		public StatisticsContainerRunSpace GetCurrentBatch()
		{
			return currentBatch;
		}

		public void SetCurrentBatch( StatisticsContainerRunSpace batch )
		{
			currentBatch = batch;
		}
	}
}
