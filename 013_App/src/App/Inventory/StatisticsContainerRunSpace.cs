/*
 * Holds the run-time state of a batching element that groups activities. At run start it checks
 * that the parent facility uses resource logic, claims each activity listed in its table as
 * belonging to this batch, and rents a processing segment from the run's pool. Its quantity
 * expression, floored to an integer, serves both as the count and as the fallback batch size.
 */
namespace App.Inventory
{
    using System.Collections.Generic;
    using App.Bindings;
    using App.Definitions;
    using App.Diagnostics;
    using App.Elements;
    using App.Expressions2;
    using App.Facility;
    using global::AddInContexts;
    using global::AddInRegistry;
    using global::AutoCompleteProviders;

    internal class StatisticsContainerRunSpace : ElementRunSpace
    {
        private SeizeElement mDefinition;
        private List<ActivityRunSpace> mActivities;
        private ProcessingSegment mProcessingSegment;

        public StatisticsContainerRunSpace(ObjectRunSpace parent, SimulationRun run, Element definition) : base(parent, run, definition)
        {
            mDefinition = Definition as SeizeElement;
        }

        public ObjectRunSpace GetModelContext()
        {
            return ParentObjectRunSpace2;
        }

        public List<ActivityRunSpace> GetChildStatistics()
        {
            return mActivities;
        }

        public ProcessingSegment GetResults()
        {
            return mProcessingSegment;
        }

        public int EvaluateCount(IRunSpaceContext context, bool flag)
        {
            // Floors toward negative infinity before the int cast, so a quantity of 3.7 gives 3
            // and -0.5 gives -1.
            return (int)System.Math.Floor((double)mDefinition.GetQuantity().Evaluate(context, ParentObjectRunSpace2, flag));
        }

        /// <summary>
        /// The batch size of an activity when neither its BatchSize nor its started segment gives
        /// one: the whole quantity evaluated now, as one batch.
        /// </summary>
        public int GetBatchSize(IRunSpaceContext context, bool validate)
        {
            return EvaluateCount(context, validate);
        }

        public override void Initialize(bool isInStartElement, bool isInEndElement)
        {
            base.Initialize(isInStartElement, isInEndElement);
            if (isInStartElement)
            {
                // A missing resource-logic setting is reported but does not stop initialization.
                if (!((FacilityModel)ParentObjectRunSpace2.Definition.definition).ResourceLogic)
                {
                    ErrorReporter.Report(this, string.Format(ResourceStrings.ResourceLogicRequiredError(), HierarchicalName, ParentObjectRunSpace2.HierarchicalName));
                }

                mActivities = new List<ActivityRunSpace>();
                int activityCount = mDefinition.GetActivities().GetRowCount(this, ParentObjectRunSpace2, this);
                for (int index = 0; index < activityCount; index++)
                {
                    using (TableCellCursor row = mDefinition.GetActivities().GetRow(index, this, ParentObjectRunSpace2, this, DefinitionKind.Element))
                    {
                        // Only the first column of each row is read; rows whose slot is empty or
                        // does not resolve to an activity are skipped.
                        ResolvedSlot<ObjectReferenceProperty> slot = row.GetSlot<ObjectReferenceProperty>(0);
                        if (slot.HasValue())
                        {
                            ActivityRunSpace activity = ElementResolver.ResolveSpecificElementProperty<ActivityRunSpace, ObjectReferenceProperty>(this, slot, index, false, false);
                            if (activity != null)
                            {
                                // An activity already claimed by another batch keeps its first
                                // owner, and the error names both. It is still added to this list,
                                // so both batches track it.
                                if (activity.GetCurrentBatch() != null)
                                {
                                    ErrorReporter.Report(this, string.Format(ResourceStrings.ActivityAlreadyAssignedError(), HierarchicalName, activity.HierarchicalName, activity.GetCurrentBatch().HierarchicalName));
                                }
                                else
                                {
                                    activity.SetCurrentBatch(this);
                                }
                                mActivities.Add(activity);
                            }
                        }
                    }
                }

                // A segment is rented only when none is held; Clear drops the reference, so the
                // next start rents a new one.
                if (mProcessingSegment == null)
                {
                    ProcessingSegmentPool pool = GetRunSpaceContext().GetChangeoverManager();
                    mProcessingSegment = pool.Rent(this, null, null);
                }
            }
        }

        public override void Clear(ResultKind mode)
        {
            mActivities = null;
            mProcessingSegment = null;
            base.Clear(mode);
        }
    }
}
