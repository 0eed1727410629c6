/*
 * Defines a queue-valued state variable whose run-time items are of type T. It holds the queue
 * kind and the insert and remove permissions, and creates QueueInstance<T> objects, which in turn
 * create the QueueState<T> objects that hold items at run time. Its static StateFunction methods
 * are what expressions call: each receives a run-time state, casts it to QueueState<T> and reads
 * counts, statistics or items from it. Positions exposed to expressions are 1-based, and 0 means
 * "not in the queue".
 */
using AgentStatistics;
using AddInContexts;
using App.Elements;
using App.Expressions3;
using App.FunctionBases;
using App.Model;
using App.Properties;
using Engine;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using System;

namespace App.Facility
{
    class QueueDefinition<T> : QueueDefinitionBase where T : class
    {
        /// <summary>
        /// Passes true and false as the two base options; the queue kind defaults to Undefined, and
        /// values are typed as real numbers.
        /// </summary>
        public QueueDefinition( string name, QueueStateType QueueStateType = QueueStateType.Undefined ) : base( name, true, false )
        {
            DataType = NumericDataType.Real;
            this.QueueStateType = QueueStateType;
        }

        /// <summary>
        /// Lets the caller choose both base options, but the queue kind is always Undefined.
        /// </summary>
        public QueueDefinition( string name, bool optionA, bool optionB ) : base( name, optionA, optionB )
        {
            DataType = NumericDataType.Real;
            this.QueueStateType = QueueStateType.Undefined;
        }

        /// <summary>
        /// The instance pairs this definition with a value list; the instance then builds one
        /// QueueState&lt;T&gt; per element run space.
        /// </summary>
        public override StateValueProperty CreateInstance( StateValueList context )
        {
            return new QueueInstance<T>( this, context );
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.acX();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.acw();
        }

        #region Dynamic Properties and Validation

        public override int IconIndex
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// The queue exposes one plain value, with no dimensions and no unit type to pick.
        /// </summary>
        protected override bool SupportsDimensions
        {
            get
            {
                return false;
            }
        }

        protected override bool SupportsUnitType
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Getter-only, so the kind is fixed once a constructor sets it; QueueState reads it to
        /// choose its statistic names.
        /// </summary>
        public override QueueStateType QueueStateType { get; }

        /// <summary>
        /// Both permissions share one bit field; a new definition starts at 0, so neither insert
        /// nor remove is allowed until set.
        /// </summary>
        [Flags]
        private enum QueueFlags
        {
            InsertAllowed = 1,
            RemoveAllowed = 2,
        }

        private QueueFlags _queueFlags;

        /// <summary>
        /// True only when every bit of the flag is set; each member here has a single bit, so this
        /// is a plain bit test.
        /// </summary>
        private bool GetFlag( QueueFlags flag )
        {
            return ( _queueFlags & flag ) == flag;
        }

        /// <summary>
        /// Sets or clears only the given bit and leaves the other bit alone. For example, with both
        /// bits set (3), SetFlag(RemoveAllowed, false) gives 3 &amp; ~2 = 1, so insert stays
        /// allowed.
        /// </summary>
        private void SetFlag( QueueFlags flag, bool value )
        {
            if ( value )
                _queueFlags |= flag;
            else
                _queueFlags &= ~flag;
        }

        /// <summary>
        /// Specifies the queue supports additions of entities directly into the queue.
        /// </summary>
        public override bool CanInsert { get => GetFlag( QueueFlags.InsertAllowed ); set => SetFlag( QueueFlags.InsertAllowed, value ); }

        /// <summary>
        /// Specifies the queue supports remove operations directly on the queue.
        /// </summary>
        public override bool CanRemove { get => GetFlag( QueueFlags.RemoveAllowed ); set => SetFlag( QueueFlags.RemoveAllowed, value ); }

        #endregion

        #region State Functions

        /// <summary>
        /// Current item count at the moment the expression is evaluated, not a statistic.
        /// </summary>
        [StateFunction( "NumberWaiting" )]
        public static double GetNumberWaiting( StateRunSpace state )
        {
            return ( state as QueueState<T> ).NumberInQueue;
        }

        /// <summary>
        /// The statistic functions return NaN until statistics are enabled on the run-time state,
        /// because QueueState has no monitor before then.
        /// </summary>
        [StateFunction( "MinimumNumberWaiting" , IsStatisticFunction = true )]
        public static double GetMinimumNumberWaiting( StateRunSpace state )
        {
            return ( state as QueueState<T> ).MinimumNumberWaiting;
        }

        [StateFunction( "MaximumNumberWaiting" , IsStatisticFunction = true )]
        public static double GetMaximumNumberWaiting( StateRunSpace state )
        {
            return ( state as QueueState<T> ).MaximumNumberWaiting;
        }

        [StateFunction( "AverageNumberWaiting" , IsStatisticFunction = true )]
        public static double GetAverageNumberWaiting( StateRunSpace state )
        {
            return ( state as QueueState<T> ).AverageNumberWaiting;
        }

        /// <summary>
        /// Tagged with the Time unit so that the result is treated as a duration; the cost
        /// functions below are tagged as Currency in the same way.
        /// </summary>
        [StateFunction( "MinimumTimeWaiting", IsStatisticFunction = true, UnitType=UnitType.Time )]
        public static double GetMinimumTimeWaiting( StateRunSpace state )
        {
            return ( state as QueueState<T> ).MinimumTimeWaiting;
        }

        [StateFunction( "MaximumTimeWaiting" , IsStatisticFunction = true , UnitType = UnitType.Time)]
        public static double GetMaximumTimeWaiting( StateRunSpace state )
        {
            return ( state as QueueState<T> ).MaximumTimeWaiting;
        }

        [StateFunction( "AverageTimeWaiting" , IsStatisticFunction = true , UnitType = UnitType.Time)]
        public static double GetAverageTimeWaiting( StateRunSpace state )
        {
            return ( state as QueueState<T> ).AverageTimeWaiting;
        }

        /// <summary>
        /// Returns the run space of the object of the head item; an empty queue yields
        /// ExpressionValue.ElementReferenceValue instead of an object.
        /// </summary>
        [StateFunction( "FirstItem", ElementReferenceReturnType = typeof( FacilityModel ) )]
        public static ExpressionValue GetFirstItem( StateRunSpace state )
        {
            QueueState<T> queueState = state as QueueState<T>;
            if ( queueState.NumberInQueue > 0 )
                return ( ElementRunSpace ) queueState.GetItemList().First().AssociatedObjectRunSpace;

            return ExpressionValue.ElementReferenceValue;
        }

        [StateFunction( "LastItem" , ElementReferenceReturnType = typeof( FacilityModel ) )]
        public static ExpressionValue GetLastItem( StateRunSpace state )
        {
            QueueState<T> queueState = state as QueueState<T>;
            if ( queueState.NumberInQueue > 0 )
                return ( ElementRunSpace ) queueState.GetItemList().Last().AssociatedObjectRunSpace;

            return ExpressionValue.ElementReferenceValue;
        }

        /// <summary>
        /// The argument is cast to int, which truncates (2.9 gives 2), and is then shifted to the
        /// list's 0-based index: 1 reads the first item. When GetAt finds no item, the function
        /// throws only if the run-space context asks for index range errors; otherwise it returns
        /// ElementReferenceValue.
        /// </summary>
        [StateFunction( "ItemAtIndex" , new string[] { "index" } , ElementReferenceReturnType = typeof( FacilityModel ) )]
        public static ExpressionValue GetItemAtIndex( StateRunSpace state, ExpressionValue[] args )
        {
            QueueState<T> queueState = state as QueueState<T>;
            int index = (int) args[ 0 ].GetNumber();
            QueueItem<T> item = queueState.GetItemList().GetAt(index - 1);
            if ( item != null )
                return ( ElementRunSpace ) item.AssociatedObjectRunSpace;

            if ( state.GetRunSpace().GetRunSpaceContext().IsIndexRangeErrorThrown() )
            {
                throw new ExpressionException( string.Format( ResourceStrings.MV() , "ItemAtIndex" ) );
            }

            return ExpressionValue.ElementReferenceValue;
        }

        /// <summary>
        /// 1-based position of the object, or 0 when the argument is not an ObjectRunSpace or the
        /// object is not queued.
        /// </summary>
        [StateFunction( "IndexOfItem" , new string[] { "object" } )]
        public static double GetIndexOfItem( StateRunSpace state , ExpressionValue[] args )
        {
            QueueState<T> queueState = state as QueueState<T>;
            ObjectRunSpace objectRunSpace = args[ 0 ].GetElement() as ObjectRunSpace;
            if( objectRunSpace != null )
            {
                return queueState.IndexOf( objectRunSpace );
            }

            return 0;
        }

        [StateFunction( "MinimumCostWaiting" , IsStatisticFunction = true , UnitType = UnitType.Currency )]
        public static double GetMinimumCostWaiting( StateRunSpace state )
        {
            return ( state as QueueState<T> ).MinimumCostWaiting;
        }

        [StateFunction( "MaximumCostWaiting" , IsStatisticFunction = true , UnitType = UnitType.Currency )]
        public static double GetMaximumCostWaiting( StateRunSpace state )
        {
            return ( state as QueueState<T> ).MaximumCostWaiting;
        }

        [StateFunction( "AverageCostWaiting" , IsStatisticFunction = true , UnitType = UnitType.Currency )]
        public static double GetAverageCostWaiting( StateRunSpace state )
        {
            return ( state as QueueState<T> ).AverageCostWaiting;
        }

        /// <summary>
        /// Returns 1 or 0 as a double, since expressions read it as a number; an argument that is
        /// not an object gives 0.
        /// </summary>
        [StateFunction( "Contains" , new string[] { "object" } )]
        public static double ContainsObject( StateRunSpace state, ExpressionValue[] args )
        {
            QueueState<T> queueState = state as QueueState<T>;
            ObjectRunSpace objectRunSpace = args[ 0 ].GetElement() as ObjectRunSpace;
            return ( objectRunSpace != null && queueState.Contains( objectRunSpace ) ) ? 1 : 0;
        }

        /// <summary>
        /// Elapsed time since the item entered: with a current time of 12.5 and an entry time of
        /// 10, the result is 2.5. The result is NaN when the argument is not an object or the
        /// object is not in this queue.
        /// </summary>
        [StateFunction( "TimeWaiting" , new string[] { "object" } , UnitType = UnitType.Time)]
        public static double GetTimeWaiting( StateRunSpace state , ExpressionValue[] args )
        {
            QueueState<T> queueState = state as QueueState<T>;
            ObjectRunSpace objectRunSpace = args[ 0 ].GetElement() as ObjectRunSpace;
            if( objectRunSpace != null )
            {
                QueueItem<T> item = queueState.GetItemList().FindByRunSpace( objectRunSpace );
                if (item != null)
                {
                    return queueState.GetRunSpace().GetTimeSource().d() - item.GetEntryTime();
                }
            }

            return double.NaN;
        }

        #endregion
    }
}
