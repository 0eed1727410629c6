/*
 * Run-time state of one queue: its items sit in a LinkedQueue<T> ordered by a ranking mode, and
 * every insert and removal passes through here. An insert sets the item's ordering rank, enqueues
 * or positions the item, and then InsertObjectToQueueCore informs the item's object, the optional
 * statistics monitor, QueueItemInserted handlers, the subclass hook and subscribers, in that
 * order. A removal mirrors this through RemoveObjectFromQueueCore and then hands the item to the
 * list's pool. SetRanking supplies the mode and the ranking expression, and EnableStatistics must
 * run before the statistic properties return numbers instead of NaN. Positions given to or
 * returned from callers are 1-based.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using GalteZa;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using AddInContexts;
using App.Bindings;
using App.Collections;
using App.Diagnostics;
using App.Elements;
using App.Expressions3;
using App.FunctionBases;
using App.Memory;
using App.Model;
using App.Properties;
using ExpressionProperty = App.Storage.ExpressionProperty;
using App.Storage;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Engine;
using Parsing;

namespace App.Facility
{
    class QueueState<T> : Entity2 where T : class
    {
        /// <summary>
        /// Obtained from the element state's Element; it is the source of QueueStateType, CanInsert
        /// and CanRemove for this state.
        /// </summary>
        private readonly QueueDefinitionBase _definition;
        private readonly LinkedQueue<T> _maintainer;
        /// <summary>
        /// Evaluated per item only when the list ranks by value (smallest or largest first); when
        /// it is null, every computed rank is 0.
        /// </summary>
        private ExpressionProperty _rankingExpression;
        /// <summary>
        /// When set, a prioritized removal calls only this delegate: this class then neither
        /// unlinks the item nor raises removal notifications.
        /// </summary>
        private Action<IRunSpaceContext, QueueItem<T>> _prioritizedRemovalCallback;
        /// <summary>
        /// Stays null until EnableStatistics runs, and every statistic reader checks it for null.
        /// </summary>
        private QueueStatistics<T> _timeMonitor;

        public QueueState( QueueInstance<T> instance, ElementRunSpace runSpace ) : base( instance , runSpace )
        {
            // The item list is built with this state as its owner before the definition is read.
            _maintainer = new LinkedQueue<T>( this );
            _definition = GetElementState().Element as QueueDefinitionBase;
        }

        public override QueueStateType QueueStateType { get => _definition.QueueStateType; }

        public LinkedQueue<T> GetItemList()
        {
            return _maintainer;
        }

        public LinkedQueue<T> Items() => GetItemList();

        /// <summary>The queue's items, as the arrive step walks them to find the requests waiting for an entity.</summary>
        public LinkedQueue<T> GetStatistics() => GetItemList();

        /// <summary>
        /// Also clears any prioritized-removal callback, because it passes null to the
        /// three-argument overload.
        /// </summary>
        public virtual void SetRanking( QueueRanking ranking, ExpressionProperty rankingExpression )
        {
            SetRanking( ranking, rankingExpression, null );
        }

        /// <summary>
        /// The mode goes to the list first; the ranking code below tests the list's Ranking(), not
        /// a field of this class.
        /// </summary>
        public virtual void SetRanking( QueueRanking ranking, ExpressionProperty rankingExpressionPropertyInstance, Action<IRunSpaceContext, QueueItem<T>> removalCallback )
        {
            GetItemList().Drain( ranking );
            _rankingExpression = rankingExpressionPropertyInstance;
            _prioritizedRemovalCallback = removalCallback;
        }

        [SuppressMessage( "Style", "IDE1006:Naming Styles", Justification = "<Pending>" )]
        public override bool Contains( ObjectRunSpace objectRunSpace )
        {
            // Relies on IndexOf returning 0 only for an object that is not queued.
            return IndexOf( objectRunSpace ) != 0;
        }

        [SuppressMessage( "Style" , "IDE1006:Naming Styles" , Justification = "<Pending>" )]
        public override int IndexOf( ObjectRunSpace objectRunSpace )
        {
            int index = 1; // return 1-based index

            // Counting starts at 1 from the head: for queued objects A, B and C, IndexOf(C)
            // returns 3.
            for( QueueItem<T> item = GetItemList().First() ; item != null ; item = item.g() )
            {
                if( item.AssociatedObjectRunSpace == objectRunSpace )
                    return index;

                ++index;
            }

            return 0;
        }

        /// <summary>
        /// Re-evaluates the ranking expression for each item and reorders the list only if at least
        /// one rank changed. It returns Reorder's result; it returns false when there is no
        /// expression, when the mode is not value-based, or when no rank changed.
        /// </summary>
        public bool UpdateRanking()
        {
            if( _rankingExpression != null )
            {
                if( GetItemList().Ranking() == QueueRanking.SmallestValueFirst || GetItemList().Ranking() == QueueRanking.LargestValueFirst )
                {
                    bool bolValuesChanged = false;
                    using( var queueItemEnumerator = GetItemList().Enumerate() )
                    {
                        while( queueItemEnumerator.MoveNext() )
                        {
                            QueueItem<T> item = queueItemEnumerator.Current;
                            double rank = GetRankingExpressionValue( item.TokenRunSpace , item.AssociatedObjectRunSpace );
                            // Exact double comparison: any difference, however small, counts as a
                            // change and triggers a reorder.
                            if( rank != item.GetOrderingRank() )
                            {
                                item.SetOrderingRank( rank );
                                bolValuesChanged = true;
                            }
                        }
                    }

                    if( bolValuesChanged )
                    {
                        return GetItemList().Reorder();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Evaluates the ranking expression through a pooled proxy built for the object, the parent
        /// link (or else the parent) and, only if the context allows token row references, the
        /// token's table rows. The proxy is disposed right after evaluation. The method returns 0
        /// when there is no expression or the list does not rank by value.
        /// </summary>
        private double GetRankingExpressionValue( TokenRunSpace token, ObjectRunSpace objectRunSpace )
        {
            double rank;
            if ( _rankingExpression != null )
            {
                if ( GetItemList().Ranking() == QueueRanking.SmallestValueFirst || GetItemList().Ranking() == QueueRanking.LargestValueFirst )
                {
                    using ( ElementRunSpaceProxy proxy = RunSpace.GetRunSpaceContext().GetRunSpacePool().A( objectRunSpace , RunSpace.ParentLink ?? RunSpace.Parent , RunSpace.ParentObjectRunSpace2, RunSpace.GetRunSpaceContext().IsTokenRowReferenceAllowed() ? token?.TableRows : null  ) )
                    {
                        rank = ( double ) _rankingExpression.F( proxy , RunSpace.ParentObjectRunSpace2 );
                    }

                    return rank;
                }
            }

            return 0;
        }

        public override bool CanInsert { get => _definition.CanInsert; }

        /// <summary>
        /// The 'as' cast yields null for an item of another type, and InsertItem then ignores it
        /// without error.
        /// </summary>
        public override void InsertQueueItem( IQueueItem allocInstance , double rankValue )
        {
            InsertItem( allocInstance as QueueItem<T> , rankValue );
        }

        public void Enqueue( QueueItem<T> allocInstance , double rankValue ) => InsertItem( allocInstance , rankValue );

        /// <summary>
        /// The ordering rank comes from this queue's own ranking expression (0 for FIFO or LIFO);
        /// rankValue is passed on to the list separately.
        /// </summary>
        public void InsertItem( QueueItem<T> allocInstance , double rankValue )
        {
            if( allocInstance != null )
            {
                allocInstance.SetOrderingRank( GetRankingExpressionValue( allocInstance.TokenRunSpace , allocInstance.AssociatedObjectRunSpace ) );
                GetItemList().Enqueue( allocInstance , rankValue );
                InsertObjectToQueueCore( allocInstance );
            }
        }

        public override void InsertQueueItem( IQueueItem allocInstance , double rankValue , IRunSpaceContext fromTokenRunSpace , ExpressionProperty rankingExpression )
        {
            InsertItem( allocInstance as QueueItem<T> , rankValue , fromTokenRunSpace , rankingExpression );
        }

        /// <summary>
        /// The given expression is evaluated in the inserting token's context, and its meaning
        /// depends on the mode. Under FIFO or LIFO it is a 1-based position, floored and shifted to
        /// 0-based: 2.7 gives index 2, and the item is inserted at list position 1. Under value
        /// ranking it becomes the item's ordering rank, and the list places the item.
        /// </summary>
        public void InsertItem( QueueItem<T> allocInstance , double rankValue , IRunSpaceContext fromTokenRunSpace , ExpressionProperty rankingExpression )
        {
            if( allocInstance != null )
            {
                double rank = ( double ) rankingExpression.F( fromTokenRunSpace , fromTokenRunSpace.ParentObjectRunSpace );
                int index;

                switch( GetItemList().Ranking() )
                {
                    case QueueRanking.FirstInFirstOut:
                    case QueueRanking.LastInFirstOut:
                        index = (int) Math.Floor( rank );
                        // With 3 items queued, valid positions are 1 through 4; any value outside
                        // that range is reported against the inserting token.
                        if ( index < 1 || index > NumberInQueue + 1 )
                        {
                            ErrorReporter.Report( fromTokenRunSpace , string.Format( ResourceStrings.Md() , allocInstance.AssociatedObjectRunSpace.HierarchicalName , GetHierarchicalName() , index.ToString() , NumberInQueue + 1 ) );
                        }
                        GetItemList().InsertAt( allocInstance , index - 1 , rankValue );
                        break;

                    case QueueRanking.LargestValueFirst:
                    case QueueRanking.SmallestValueFirst:
                        allocInstance.SetOrderingRank( rank );
                        GetItemList().Enqueue( allocInstance , rankValue );
                        break;
                }

                InsertObjectToQueueCore( allocInstance );
            }
        }

        /// <summary>
        /// Runs after the item is in the list: the object, the monitor, event handlers and the
        /// subclass hook all see it as queued, and subscribers are notified last.
        /// </summary>
        private void InsertObjectToQueueCore( QueueItem<T> allocInstance )
        {
            allocInstance.AssociatedObjectRunSpace?.EnqueueItem( allocInstance );
            _timeMonitor?.RecordRemoval( allocInstance );
            QueueItemInserted?.Invoke( this , new ArrivalEventArgs( this , allocInstance ) );
            NotifyQueueItemInsertedCore( allocInstance );
#pragma warning disable 0618
            NotifySubscribers( StateRunSpace.ChangeKind.None , -1 );
#pragma warning restore 0618
        }

        public override event EventHandler<ArrivalEventArgs> QueueItemInserted;

        /// <summary>
        /// Empty hook for subclasses; it runs after QueueItemInserted handlers and before
        /// subscribers are notified.
        /// </summary>
        protected virtual void NotifyQueueItemInsertedCore( QueueItem<T> allocInstance )
        {
        }

        /// <summary>
        /// Appends the objects in queue order to the caller's list without clearing it first; items
        /// with no associated object are skipped.
        /// </summary>
        public override void AddInsertedObjectsToList( List<ObjectRunSpace> insertedObjects )
        {
            for( QueueItem<T> item = GetItemList().First(); item != null; item = item.g() )
            {
                if (item.AssociatedObjectRunSpace != null)
                {
                    insertedObjects.Add(item.AssociatedObjectRunSpace);
                }
            }
        }

        /// <summary>
        /// Computes the entity's rank and looks for an item with that key. On a match it returns
        /// that item's value and the value of the item after it (null at the tail). With no match
        /// it returns null and the head's value, or two nulls when the queue is empty. Outside
        /// value ranking the rank is always 0.
        /// </summary>
        public Tuple<T , T> GetAdjacentItems( TokenRunSpace token , ObjectRunSpace entity )
        {
            double rank = GetRankingExpressionValue( token , entity );
            QueueItem<T> item = GetItemList().FindByKey( rank );
            if( item != null )
            {
                T active = item.E();
                T subsequent = null;
                if( item.g() != null )
                    subsequent = item.g().E();

                return Tuple.Create<T , T>( active , subsequent );
            }
            else if ( GetItemList().Count() > 0 )
            {
                return Tuple.Create<T , T>( null , GetItemList().First().E() );
            }

            return Tuple.Create<T , T>( null , null );
        }

        public override bool CanRemove { get => _definition.CanRemove; }

        public void RemoveItem( QueueItem<T> item )
        {
            RemoveItem( item , false );
        }

        public void Remove( QueueItem<T> item ) => RemoveItem( item );

        /// <summary>
        /// A null item is ignored.
        /// </summary>
        public void RemoveItem( QueueItem<T> item , bool prioritized )
        {
            if( item != null )
            {
                RemoveFromQueue( null , item , prioritized );
            }
        }

        public override ObjectRunSpace RemoveQueueItem( int index )
        {
            return RemoveQueueItem( index , false );
        }

        public override ObjectRunSpace RemoveQueueItem( int index , bool prioritized )
        {
            return RemoveQueueItem( null , index , prioritized );
        }

        /// <summary>
        /// The index is 1-based. The object is read before removal and returned; the result is null
        /// when no item is at that position. With a prioritized callback, the returned object may
        /// still be queued, since the callback decides.
        /// </summary>
        public override ObjectRunSpace RemoveQueueItem( IRunSpaceContext context , int index , bool prioritized )
        {
            QueueItem<T> item = GetItemList().GetAt(index - 1);
            if ( item != null )
            {
                ObjectRunSpace objectRunSpace = item.AssociatedObjectRunSpace;
                RemoveFromQueue( context , item, prioritized );
                return objectRunSpace;
            }

            return null;
        }

        public override bool RemoveQueueItem( ObjectRunSpace objectRunSpace )
        {
            return RemoveQueueItem( objectRunSpace , false );
        }

        public override bool RemoveQueueItem( ObjectRunSpace objectRunSpace , bool prioritized )
        {
            return RemoveQueueItem( null , objectRunSpace , prioritized );
        }

        /// <summary>
        /// Returns true whenever the object has an item here, even when a prioritized callback
        /// handles it instead of a direct removal.
        /// </summary>
        public override bool RemoveQueueItem( IRunSpaceContext context , ObjectRunSpace objectRunSpace , bool prioritized )
        {
            QueueItem<T> item = GetItemList().FindByRunSpace(objectRunSpace);
            if( item != null )
            {
                RemoveFromQueue( context , item, prioritized );
                return true;
            }

            return false;
        }

        /// <summary>
        /// The context reaches only the callback; the default path ignores it. When prioritized is
        /// true but no callback is set, the default removal runs.
        /// </summary>
        private void RemoveFromQueue( IRunSpaceContext context , QueueItem<T> item , bool prioritized )
        {
            if( prioritized && _prioritizedRemovalCallback != null )
            {
                _prioritizedRemovalCallback( context , item );
            }
            else
            {
                GetItemList().Remove(item);
                RemoveObjectFromQueueCore( item );
            }
        }

        /// <summary>
        /// Mirrors the insert path; the item goes to the list's pool only after every listener has
        /// seen it, and subscribers are notified last.
        /// </summary>
        private void RemoveObjectFromQueueCore( QueueItem<T> item )
        {
            item.AssociatedObjectRunSpace?.DequeueItem( item );
            _timeMonitor?.RecordDeparture( item );
            QueueItemRemoved?.Invoke( this , new DepartureEventArgs( this , item ) );
            NotifyQueueItemRemovedCore( item );
            GetItemList().Pool.A( item );
#pragma warning disable 0618
            NotifySubscribers( StateRunSpace.ChangeKind.None , -1 );
#pragma warning restore 0618
        }

        public override event EventHandler<DepartureEventArgs> QueueItemRemoved;

        /// <summary>
        /// Tells the queue's subscribers its contents changed without inserting or removing an item
        /// (as an insert or a removal ends), so waiting requests are considered again.
        /// </summary>
        public void Refresh()
        {
#pragma warning disable 0618
            NotifySubscribers( StateRunSpace.ChangeKind.None , -1 );
#pragma warning restore 0618
        }

        public void NotifyAvailabilityChanged() => Refresh();

        /// <summary>
        /// Empty hook for subclasses, called after QueueItemRemoved handlers and before the item
        /// goes to the pool.
        /// </summary>
        protected virtual void NotifyQueueItemRemovedCore( QueueItem<T> item )
        {
        }

        /// <summary>
        /// Creates the monitor once; later calls keep the same monitor and reset it, which restarts
        /// the statistics.
        /// </summary>
        public void EnableStatistics()
        {
            if( _timeMonitor == null )
            {
                _timeMonitor = new QueueStatistics<T>( this );
            }

            _timeMonitor.Reset();
        }

        /// <summary>
        /// Picks the container and object statistic names and the unit label from the queue kind;
        /// the default case uses the element's display name, as the batch, allocation and schedule
        /// kinds do. Nothing is reported until statistics are enabled. Six values are reported: the
        /// average, minimum and maximum count under the container name, and the same three waiting
        /// times, tagged as Time, under the object name.
        /// </summary>
        public override void GetReportedStatistics( IStatisticsArchive archive )
        {
            string mgmt_Container;
            string name_Container;
            string mgmt_Object;
            string name_Object;
            string unitTypeId;

            switch( _definition.QueueStateType )
            {

                case QueueStateType.BatchMembersQueue:
                case QueueStateType.RequirementAllocationQueue:
                case QueueStateType.ScheduleRowInstanceContents:
                    mgmt_Container = QueueStatisticNames.bJj;
                    name_Container = GetElementState().Element.DisplayName;
                    mgmt_Object = QueueStatisticNames.bJJ;
                    name_Object = GetElementState().Element.DisplayName;
                    unitTypeId = StatisticsLabels.biz;
                    break;

                case QueueStateType.EntityBatchMembersQueue:
                    mgmt_Container = QueueStatisticNames.bJV;
                    name_Container = StatisticSubject.bJF;
                    mgmt_Object = QueueStatisticNames.bJv;
                    name_Object = StatisticSubject.bJd;
                    unitTypeId = StatisticsLabels.bJA;
                    break;

                case QueueStateType.LinkContentsQueue:
                    mgmt_Container = QueueStatisticNames.bJp;
                    name_Container = StatisticSubject.bJF;
                    mgmt_Object = QueueStatisticNames.bJS;
                    name_Object = StatisticSubject.bJD;
                    unitTypeId = StatisticsLabels.biz;
                    break;

                case QueueStateType.StationContentsQueue:
                    mgmt_Container = QueueStatisticNames.bJO;
                    name_Container = StatisticSubject.bJF;
                    mgmt_Object = QueueStatisticNames.bJN;
                    name_Object = StatisticSubject.bJd;
                    unitTypeId = null;
                    break;

                default:
                    mgmt_Container = QueueStatisticNames.bJj;
                    name_Container = GetElementState().Element.DisplayName;
                    mgmt_Object = QueueStatisticNames.bJJ;
                    name_Object = GetElementState().Element.DisplayName;
                    unitTypeId = null;
                    break;
            }

            if( _timeMonitor != null )
            {
                // The flag is Member1 only when the average count is positive; an unused queue
                // reports Member0.
                StatisticFlag isInitialized = AverageNumberWaiting > 0 ? StatisticFlag.Member1 : StatisticFlag.Member0;

                archive.ReportStatistic( mgmt_Container , StatisticGroup.bjH , name_Container, RunSpace, AverageNumberWaiting , unitTypeId, isInitialized, UnitType.Unspecified );
                archive.ReportStatistic( mgmt_Container , StatisticGroup.bjI , name_Container, RunSpace, MinimumNumberWaiting , unitTypeId, isInitialized, UnitType.Unspecified );
                archive.ReportStatistic( mgmt_Container , StatisticGroup.bjh , name_Container, RunSpace, MaximumNumberWaiting , unitTypeId, isInitialized, UnitType.Unspecified );
                archive.ReportStatistic( mgmt_Object , StatisticGroup.bjH , name_Object , RunSpace , AverageTimeWaiting , unitTypeId , isInitialized, UnitType.Time );
                archive.ReportStatistic( mgmt_Object , StatisticGroup.bjI , name_Object , RunSpace , MinimumTimeWaiting , unitTypeId , isInitialized, UnitType.Time );
                archive.ReportStatistic( mgmt_Object , StatisticGroup.bjh , name_Object , RunSpace , MaximumTimeWaiting , unitTypeId , isInitialized, UnitType.Time );
            }
        }

        /// <summary>
        /// Forwards to the monitor; does nothing while statistics are disabled.
        /// </summary>
        public void ClearStatistics()
        {
            _timeMonitor?.RecordArrival();
        }

        /// <summary>
        /// Each statistic property below returns NaN while statistics are disabled and otherwise
        /// reads the matching monitor value.
        /// </summary>
        [SuppressMessage( "Style" , "IDE1006:Naming Styles" , Justification = "" )]
        public double MinimumNumberWaiting
        {
            get
            {
                if (_timeMonitor != null)
                    return _timeMonitor.MinimumLength();

                return double.NaN;
            }
        }

        [SuppressMessage( "Style" , "IDE1006:Naming Styles" , Justification = "" )]
        public double MaximumNumberWaiting
        {
            get
            {
                if (_timeMonitor != null)
                    return _timeMonitor.MaximumLength();

                return double.NaN;
            }
        }

        [SuppressMessage( "Style" , "IDE1006:Naming Styles" , Justification = "" )]
        public double AverageNumberWaiting
        {
            get
            {
                if (_timeMonitor != null)
                    return _timeMonitor.AverageLength();

                return double.NaN;
            }
        }

        [SuppressMessage( "Style" , "IDE1006:Naming Styles" , Justification = "" )]
        public double MinimumTimeWaiting
        {
            get
            {
                if (_timeMonitor != null)
                    return _timeMonitor.MinimumDuration();

                return double.NaN;
            }
        }

        [SuppressMessage( "Style" , "IDE1006:Naming Styles" , Justification = "" )]
        public double MaximumTimeWaiting
        {
            get
            {
                if (_timeMonitor != null)
                    return _timeMonitor.MaximumDuration();

                return double.NaN;
            }
        }

        [SuppressMessage( "Style" , "IDE1006:Naming Styles" , Justification = "" )]
        public double AverageTimeWaiting
        {
            get
            {
                if (_timeMonitor != null)
                    return _timeMonitor.AverageDuration();

                return double.NaN;
            }
        }

        [SuppressMessage( "Style" , "IDE1006:Naming Styles" , Justification = "" )]
        public double MinimumCostWaiting
        {
            get
            {
                if (_timeMonitor != null)
                    return _timeMonitor.MinimumCost();

                return double.NaN;
            }
        }

        [SuppressMessage( "Style" , "IDE1006:Naming Styles" , Justification = "" )]
        public double MaximumCostWaiting
        {
            get
            {
                if (_timeMonitor != null)
                    return _timeMonitor.MaximumCost();

                return double.NaN;
            }
        }

        [SuppressMessage( "Style" , "IDE1006:Naming Styles" , Justification = "" )]
        public double AverageCostWaiting
        {
            get
            {
                if (_timeMonitor != null)
                    return _timeMonitor.AverageCost();

                return double.NaN;
            }
        }

        public override int NumberInQueue
        {
            get
            {
                return GetItemList().Count();
            }
        }

        /// <summary>
        /// Reading gives the item count; an assigned value is ignored, and assigning only notifies
        /// subscribers.
        /// </summary>
        public override ExpressionValue ExpressionValue
        {
            get
            {
                return ( ExpressionValue ) ( double ) GetItemList().Count();
            }

            set
            {
                NotifySubscribers( StateRunSpace.ChangeKind.None, -1 );
            }
        }

        /// <summary>
        /// The contents cannot be set from a value, so this and SetTableValue do nothing.
        /// </summary>
        public override void SetExpressionValueWithoutRunSpaceNotifications( ExpressionValue value )
        {
            // No Op
        }

        public override object TableValue( IUnitContext unitContext )
        {
            return GetItemList().Count();
        }

        public override void SetTableValue( object value , IUnitContext unitContext )
        {
            // No Op
        }

        public override string FormattedValue( IUnitContext unitContext )
        {
            return GetItemList().Count().ToString();
        }

        /// <summary>
        /// An empty queue counts as 0.
        /// </summary>
        public override ExpressionValue InitialValue
        {
            get
            {
                return (ExpressionValue)0;
            }
        }

        protected override void CopyFromCore( StateRunSpace value )
        {
            return;
        }

        internal override void InitializeStateImpl( StateRunSpace.InitializationKind value )
        {
            return;
        }

        internal override void ResetState()
        {
            return;
        }

        /// <summary>
        /// Removes the head until the list is empty. It uses non-prioritized removal, so a callback
        /// is bypassed, and every removal still raises its events and notifications. The resultKind
        /// argument is not used.
        /// </summary>
        public override void ClearState( ResultKind resultKind )
        {
            while( GetItemList().Count() > 0 )
            {
                QueueItem<T> item = GetItemList().First();
                RemoveItem( item );
                // Simply remove the objects from the queue without doing anything with them.
            }
        }

        /// <summary>Empties the queue, as the queue's state is cleared (its items are let go without anything done with them).</summary>
        public void Clear() => ClearState( default( ResultKind ) );

        /// <summary>
        /// The getter returns the item count after a time-source call; the setter ignores the
        /// value.
        /// </summary>
        public override double StateValue
        {
            get
            {
                GetRunSpace().GetTimeSource().l<DorvetecCrossThreadException>();

                return GetItemList().Count();
            }
            set
            {
                // NO OP
            }
        }

        /// <summary>
        /// Looks up the object that belongs to the execution context; returns the time since its
        /// entry, or NaN when the object is not queued.
        /// </summary>
        public override double TimeWaiting( IExecutionContext context )
        {
            QueueItem<T> item = GetItemList().FindByRunSpace( ( context as ExecutionContextBase ).GetForeignObject() as ObjectRunSpace );
            if( item != null )
            {
                return GetRunSpace().GetTimeSource().d() - item.GetEntryTime();
            }

            return double.NaN;
        }

        /// <summary>
        /// 1-based position of the execution context's object, or 0 when it is not queued.
        /// </summary>
        public override int IndexOf( IExecutionContext context )
        {
            return IndexOf( ( context as ExecutionContextBase ).GetForeignObject() as ObjectRunSpace );
        }
    }
}
