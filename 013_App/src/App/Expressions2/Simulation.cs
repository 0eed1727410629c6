/*
 * Holds two kinds of XML-stored model change records, plus the runtime bookkeeping for the child
 * activities of a seize. ChangeDescription and StringReplacementChange read and write themselves
 * as XML elements through XmlHelper callbacks. StringReplacementChange can also rewrite the
 * property strings and exclusion expressions in the processes a model owns. ProcessingSegment
 * tracks one pass through a seize's child activities, with one ItemProcessor per activity: Step
 * starts them one at a time and Finish advances them. ItemProcessor splits an activity's item
 * count into batches, and ProcessingSegmentPool keeps spare segments on a stack linked through
 * their parent field.
 */
using App.Containers;
using App.Facility;
using App.Inventory;
using App.Model;
using App.Properties;
using App.Tables;
using App.Tokens;
using AutoCompleteProviders;
using Parsing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace App.Expressions2
{
    /// <summary>
    /// A version number paired with free text. WriteXml puts the version under the name Version and
    /// the text as the element's content, and Read fills a fresh instance from the same layout.
    /// </summary>
    internal class ChangeDescription
    {
        private int version;
        private string description;
        public int GetVersion() => version;
        public string GetDescription() => description;
        private const string ElementName = "ChangeDescription";
        public ChangeDescription(int version, string description)
        {
            this.version = version;
            this.description = description;
        }

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ChangeDescription");
            // The version is formatted with the invariant culture, so the stored text does not
            // depend on the machine's regional settings.
            XmlHelper.a(writer, "Version", this.GetVersion().ToString(System.Globalization.CultureInfo.InvariantCulture));
            writer.WriteString(description);
            writer.WriteEndElement();
        }

        public void SetDescription(string value) { description = value; }
        private void ReadElement(XmlReader reader)
        {
            // ReadAttributes and ReadText are handed to XmlHelper.A as callbacks, and they are the
            // only code that sets version and description on a read instance.
            XmlHelper.A(reader, "ChangeDescription", new XmlHelper.ElementReadAction(ReadAttributes), new XmlHelper.ElementHandler(ReadText));
        }
        /// <summary>
        /// Only Read uses this constructor, so version stays 0 and description null until
        /// ReadElement's callbacks assign them.
        /// </summary>
        private ChangeDescription()
        {
        }
        /// <summary>
        /// Returns null without touching the reader when it is not on a ChangeDescription element.
        /// Otherwise it passes the reader to the new instance's ReadElement.
        /// </summary>
        internal static ChangeDescription Read(XmlReader reader)
        {
            if (reader.Name == "ChangeDescription")
            {
                ChangeDescription change = new ChangeDescription();
                change.ReadElement(reader);
                return change;
            }
            return null;
        }
        private void ReadAttributes(XmlReader reader)
        {
            XmlHelper.A(reader, "Version", new Action<int>(SetVersion));
        }

        private void SetVersion(int value)
        {
            version = value;
        }

        private bool ReadText(XmlReader reader)
        {
            return XmlHelper.A(reader, new Action<string>(StoreText));
        }

        private void StoreText(string value)
        {
            description = value;
        }
    }
}

namespace App.Expressions2
{
    /// <summary>
    /// A regex pattern and its replacement, tagged with a version. The static helpers apply a list
    /// of these to every process a model owns.
    /// </summary>
    internal class StringReplacementChange
    {
        private int version;
        private string pattern;
        private string replacement;
        public int GetVersion() => version;
        public string GetRegexPattern() => pattern;
        public string GetReplacementString() => replacement;
        private const string ElementName = "ChangeStringReplacement";

        public StringReplacementChange()
        {
        }

        public StringReplacementChange(int version, string regularExpressionPattern, string replacementString)
        {
            this.version = version;
            pattern = regularExpressionPattern;
            replacement = replacementString;
        }

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("ChangeStringReplacement");
            XmlHelper.a(writer, "Version", version.ToString(System.Globalization.CultureInfo.InvariantCulture));
            XmlHelper.a(writer, "RegularExpressionPattern", pattern);
            XmlHelper.a(writer, "ReplacementString", replacement);
            writer.WriteEndElement();
        }
        private void ReadElement(XmlReader reader)
        {
            // The content callback returns true and reads nothing, so only the three attributes
            // carry data for this element.
            XmlHelper.A(reader, "ChangeStringReplacement", new XmlHelper.ElementReadAction(ReadAttributes), _ => true);
        }

        internal static StringReplacementChange Read(XmlReader reader)
        {
            if (reader.Name == "ChangeStringReplacement")
            {
                StringReplacementChange change = new StringReplacementChange();
                change.ReadElement(reader);
                return change;
            }
            return null;
        }

        /// <summary>
        /// Applies the replacements in list order, each one working on the output of the one
        /// before. With a→b followed by b→c, the text "a" ends up as "c". An empty list returns the
        /// text unchanged.
        /// </summary>
        private static string ApplyReplacements(string text, List<StringReplacementChange> replacements)
        {
            foreach (StringReplacementChange change in replacements)
            {
                // The replacement string uses .NET substitution syntax such as $1. Each call
                // throws RegexMatchTimeoutException if matching runs past five seconds.
                text = Regex.Replace(text, change.pattern, change.replacement, RegexOptions.None, TimeSpan.FromSeconds(5L));
            }
            return text;
        }

        /// <summary>
        /// Walks every property of the row. A RepeatGroup is not rewritten itself, but each of its
        /// child rows is handled by a recursive call, so nested groups are reached at any depth.
        /// </summary>
        private static void ApplyToRow(TableRow row, List<StringReplacementChange> replacements)
        {
            using (IEnumerator<PropertyInstance> enumerator = row.BY().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    PropertyInstance item = enumerator.Current;
                    RepeatGroup group = item as RepeatGroup;
                    if (group != null)
                    {
                        foreach (TableRow instance in group.fdk)
                        {
                            ApplyToRow(instance, replacements);
                        }
                        continue;
                    }
                    // The text read from HXJ goes through the whole replacement list and is
                    // written back through SetStringValue.
                    item.SetStringValue(ApplyReplacements(item.HXJ, replacements), null, PropertyInstance.joy.a());
                }
            }
        }
        /// <summary>
        /// Rewrites the step's property rows first and then its exclusion expression.
        /// </summary>
        private static void ApplyToStep(StepBase step, List<StringReplacementChange> replacements)
        {
            ApplyToRow(step.propertyGroup, replacements);
            step.ExclusionExpression = ApplyReplacements(step.ExclusionExpression, replacements);
        }

        private static void ApplyToProcess(ProcessElement process, List<StringReplacementChange> replacements)
        {
            foreach (StepBase step in process.Steps())
            {
                ApplyToStep(step, replacements);
            }
        }

        /// <summary>
        /// Only processes that IsOwnedBy reports as belonging to this model are rewritten; other
        /// entries in Experiments2 are left as they are.
        /// </summary>
        internal static void AddReplacementsForObject(FacilityModel model, List<StringReplacementChange> replacements)
        {
            foreach (ProcessElement process in model.Experiments2)
            {
                if (process.IsOwnedBy(model))
                {
                    ApplyToProcess(process, replacements);
                }
            }
        }

        /// <summary>
        /// The attribute names match those WriteXml writes, so a change read back carries the same
        /// version, pattern and replacement.
        /// </summary>
        private void ReadAttributes(XmlReader reader)
        {
            XmlHelper.A(reader, "Version", new Action<int>(SetVersion));
            XmlHelper.A(reader, "RegularExpressionPattern", new Action<string>(SetPattern));
            XmlHelper.A(reader, "ReplacementString", new Action<string>(SetReplacement));
        }

        private void SetVersion(int value)
        {
            version = value;
        }

        private void SetPattern(string value)
        {
            pattern = value;
        }

        private void SetReplacement(string value)
        {
            replacement = value;
        }
    }
}

namespace App.Expressions2
{
    /// <summary>
    /// One pass through the child activities of a seize. processors[i] drives activity i+1. The
    /// indices exposed to callers are 1-based, with 0 meaning no activity is running, and
    /// completedCount activities have finished. A NaN startTime means StartAt has not run yet.
    /// </summary>
    internal class ProcessingSegment
    {
        private StatisticsContainerRunSpace owner;
        private SeizeElement seizeElement;
        private TravelingEntity context;
        private double startTime;
        private double accumulatedTime;
        private double processingTime;
        /// <summary>
        /// Holds the count EvaluateCount gave at StartAt, clamped to at least 0; every
        /// ItemProcessor takes its item count from here.
        /// </summary>
        private int startIndex;
        /// <summary>
        /// The number of processors bound by Initialize. Only the first itemCount entries of
        /// processors belong to the current use.
        /// </summary>
        private int itemCount;
        private int currentIndex;
        private int completedCount;
        /// <summary>
        /// Reset does not empty this list. Entries beyond itemCount are kept so AddProcessor can
        /// reuse them, which means processors.Count can exceed itemCount.
        /// </summary>
        private List<ItemProcessor> processors;
        /// <summary>
        /// While the segment sits in ProcessingSegmentPool, this serves as the link to the next
        /// spare segment.
        /// </summary>
        private ProcessingSegment parent;
        private bool interrupted;
        private int savedIndex;
        private int pendingCount;
        /// <summary>
        /// Sized in Initialize from the value the activity resources' A returns; it is null while
        /// the segment is pooled.
        /// </summary>
        private bool[] activeFlags;
        public ProcessingSegment()
        {
            owner = null;
            seizeElement = null;
            context = null;
            startTime = double.NaN;
            accumulatedTime = 0;
            processingTime = double.NaN;
            startIndex = 0;
            itemCount = 0;
            currentIndex = 0;
            completedCount = 0;
            processors = new List<ItemProcessor>();
            parent = null;
            interrupted = false;
            savedIndex = 0;
            pendingCount = 0;
            activeFlags = null;
        }
        /// <summary>
        /// Must run before StartAt. statistics.Definition must be a SeizeElement, because the cast
        /// result is used at once. One processor is bound per child statistics entry, in the order
        /// GetChildStatistics yields them.
        /// </summary>
        internal void Initialize(StatisticsContainerRunSpace statistics, TokenRunSpace token, TravelingEntity entity)
        {
            owner = statistics;
            seizeElement = statistics.Definition as SeizeElement;
            context = entity;
            activeFlags = new bool[seizeElement.GetActivityResources().A(token, owner.GetModelContext(), owner)];
            foreach (ActivityRunSpace activity in statistics.GetChildStatistics())
            {
                AddProcessor(activity);
            }
        }
        /// <summary>
        /// Reuses the processor already in slot itemCount when an earlier use left one there, and
        /// grows the list only otherwise. Either way the slot is rebound to this segment and
        /// activity.
        /// </summary>
        private void AddProcessor(ActivityRunSpace activity)
        {
            ItemProcessor processor;
            if (itemCount < processors.Count)
            {
                processor = processors[itemCount];
            }
            else
            {
                processor = new ItemProcessor();
                processors.Add(processor);
            }
            processor.Bind(this, activity);
            itemCount++;
        }
        /// <summary>
        /// Marks the segment as started and fixes the item count that every activity will use. A
        /// negative count becomes 0, which makes each processor finish at once with no batches.
        /// </summary>
        public void StartAt(TokenRunSpace token)
        {
            startTime = owner.GetTimeSource().d();
            startIndex = owner.EvaluateCount(token, false);
            if (startIndex < 0)
            {
                startIndex = 0;
            }
            processingTime = seizeElement.GetMaximumMakespan().F(token, owner.ParentObjectRunSpace2);
            savedIndex = 0;
            pendingCount = 0;
        }
        /// <summary>
        /// Starts the next activity only when the segment has started, no activity is running and
        /// some remain. For example, with completedCount 2 of 3 it sets currentIndex to 3 and
        /// starts processors[2]. In any other state the call does nothing.
        /// </summary>
        public void Step(TokenRunSpace token)
        {
            if (!IsStarted())
            {
                return;
            }
            if (currentIndex > 0)
            {
                return;
            }
            if (completedCount == itemCount)
            {
                return;
            }
            currentIndex = completedCount + 1;
            processors[currentIndex - 1].Start(token);
        }
        /// <summary>
        /// Advances the running processor by one batch. Only once that processor reports finished
        /// is the slot cleared and completedCount raised. An activity with three batches therefore
        /// needs three Finish calls before Step moves on.
        /// </summary>
        public void Finish()
        {
            if (currentIndex == 0)
            {
                return;
            }
            ItemProcessor processor = processors[currentIndex - 1];
            processor.Advance();
            if (processor.IsFinished())
            {
                currentIndex = 0;
                completedCount++;
            }
            // The increment leaves accumulatedTime equal to the time source reading minus
            // startTime. With startTime 10, accumulatedTime 3 and a reading of 20, it becomes 3 +
            // (20 − 13) = 10.
            accumulatedTime += owner.GetTimeSource().d() - (startTime + accumulatedTime);
        }
        /// <summary>
        /// Unlike Finish, this does not count the running activity as completed. It only freezes
        /// the accumulated time, clears the running index and sets interrupted.
        /// </summary>
        public void Stop()
        {
            accumulatedTime += owner.GetTimeSource().d() - (startTime + accumulatedTime);
            currentIndex = 0;
            interrupted = true;
        }
        /// <summary>
        /// A 1-based lookup that matches currentIndex. An index of 0, or one above itemCount, gives
        /// null rather than a leftover processor from an earlier use.
        /// </summary>
        public ItemProcessor GetItem(int index)
        {
            if (index > 0 && index <= itemCount)
            {
                return processors[index - 1];
            }
            return null;
        }
        public bool[] GetActiveFlags() => activeFlags;
        public StatisticsContainerRunSpace GetOwner() => owner;
        public TravelingEntity GetContext() => context;
        public double GetStartTime() => startTime;
        public int GetStartIndex() => startIndex;
        public double GetProcessingTime() => processingTime;
        /// <summary>
        /// Worked out live from the time source rather than read from the field. It reduces to the
        /// reading minus startTime, and it is NaN before StartAt.
        /// </summary>
        public double GetAccumulatedTime() => accumulatedTime + (owner.GetTimeSource().d() - (startTime + accumulatedTime));
        public int GetCurrentIndex() => currentIndex;
        public int GetItemCount() => itemCount;
        public int GetSavedIndex() => savedIndex;
        public void SetSavedIndex(int value) { savedIndex = value; }
        public int GetPendingCount() => pendingCount;
        public void SetPendingCount(int value) { pendingCount = value; }
        public ProcessingSegment GetParent() => parent;
        public void SetParent(ProcessingSegment value) { parent = value; }
        public bool IsStarted()
        {
            if (double.IsNaN(startTime))
            {
                return false;
            }
            return true;
        }
        public bool IsInterrupted() => interrupted;
        public double ComputeDuration(TravelingEntity entity, bool includeSchedule)
        {
            return ComputeRangeDuration(entity, includeSchedule, 1, itemCount);
        }
        /// <summary>
        /// Estimates the total time of activities first through last (1-based, inclusive) without
        /// calling Finish or Step. Empty or out-of-range requests give 0, and a first below 1 is
        /// raised to 1. last is used as given, so it must not exceed itemCount.
        /// </summary>
        public double ComputeRangeDuration(TravelingEntity entity, bool includeSchedule, int first, int last)
        {
            if (itemCount == 0)
            {
                return 0;
            }
            if (first > itemCount)
            {
                return 0;
            }
            if (first > last)
            {
                return 0;
            }
            if (last < 1)
            {
                return 0;
            }
            if (first < 1)
            {
                first = 1;
            }
            double total = 0;
            // Each estimate starts where the previous one ended: if the first activity reports
            // endTime 105 from a start of 100, the second is evaluated from 105. The time is never
            // moved backwards.
            double time = owner.GetTimeSource().d();
            // The segment that NeedsDefaultCostCenter returns is saved here and passed back to
            // entity.A after the loop, so the entity ends up as it was found.
            ProcessingSegment previous = entity.NeedsDefaultCostCenter();
            int savedCurrentIndex = currentIndex;
            entity.A(this);
            using (ElementRunSpaceProxy proxy = owner.GetRunSpaceContext().GetRunSpacePool().A(entity, owner.ParentObjectRunSpace2, owner.ParentObjectRunSpace2, null))
            {
                for (int i = first; i <= last; i++)
                {
                    // currentIndex points at the activity under estimate while its Process runs;
                    // savedCurrentIndex restores it after the loop.
                    currentIndex = i;
                    double endTime;
                    total += processors[i - 1].Process(proxy, includeSchedule, time, out endTime);
                    if (time < endTime)
                    {
                        time = endTime;
                    }
                    // Once the sum is infinite it stays infinite, so the remaining activities are
                    // skipped.
                    if (double.IsPositiveInfinity(total))
                    {
                        break;
                    }
                }
            }
            entity.A(previous);
            currentIndex = savedCurrentIndex;
            return total;
        }

        public Schedule2 GetTimeline() => owner.GetModelContext().GetResourceState().ae();

        // The same values under the names other callers use: the seize's statistics container
        // whose child activities this segment runs, the activity now running (1-based, 0 for
        // none), the count evaluated at the start, an activity's processor, and the estimates.
        public StatisticsContainerRunSpace GetBatchContainer() => GetOwner();
        public StatisticsContainerRunSpace b() => GetOwner();
        public int GetStepEnd() => GetCurrentIndex();
        public int e() => GetCurrentIndex();
        public int GetNumberInProcess() => GetStartIndex();
        /// <summary>
        /// Whether the segment has a batch size of its own: once started it holds the count
        /// evaluated at its start, which an activity without a BatchSize takes as one batch.
        /// </summary>
        public bool HasBatchSize() => IsStarted();
        public int GetBatchSize() => GetStartIndex();
        public ItemProcessor GetProcessor(int index) => GetItem(index);
        public ItemProcessor A(int index) => GetItem(index);
        public double A(TravelingEntity entity, bool includeSchedule) => ComputeDuration(entity, includeSchedule);
        public double A(TravelingEntity entity, bool includeSchedule, int first, int last) => ComputeRangeDuration(entity, includeSchedule, first, last);
        public double GetExpectedDuration(TravelingEntity entity, bool includeSchedule, int first, int last) => ComputeRangeDuration(entity, includeSchedule, first, last);

        /// <summary>
        /// Clears only the first itemCount processors, the ones in use, and keeps the list so
        /// AddProcessor can reuse its objects. Every field goes back to its constructor value,
        /// parent included.
        /// </summary>
        internal void Reset()
        {
            for (int i = 0; i < itemCount; i++)
            {
                processors[i].Clear();
            }
            owner = null;
            seizeElement = null;
            context = null;
            startTime = double.NaN;
            accumulatedTime = 0;
            processingTime = double.NaN;
            startIndex = 0;
            itemCount = 0;
            currentIndex = 0;
            completedCount = 0;
            parent = null;
            interrupted = false;
            savedIndex = 0;
            pendingCount = 0;
            activeFlags = null;
        }
    }
}


namespace App.Expressions2
{
    /// <summary>
    /// A stack of spare segments linked through their parent field, with pooled as the top.
    /// </summary>
    internal class ProcessingSegmentPool
    {
        private ProcessingSegment pooled;
        /// <summary>
        /// Pops the top segment, or creates a new one when the stack is empty. It unlinks the
        /// segment before Initialize, so a rented segment's parent starts as null.
        /// </summary>
        public ProcessingSegment Rent(StatisticsContainerRunSpace statistics, TokenRunSpace token, TravelingEntity entity)
        {
            ProcessingSegment segment;
            if (pooled == null)
            {
                segment = new ProcessingSegment();
            }
            else
            {
                segment = pooled;
                pooled = segment.GetParent();
                segment.SetParent(null);
            }
            segment.Initialize(statistics, token, entity);
            return segment;
        }

        public void Return(ProcessingSegment segment)
        {
            // Reset runs first because it sets parent to null; linking afterwards keeps the
            // segment on the stack.
            segment.Reset();
            segment.SetParent(pooled);
            pooled = segment;
        }

        /// <summary>A stopped segment handed back (the end-operation step's call): Return.</summary>
        public void A(ProcessingSegment segment) => Return(segment);
    }
}


namespace App.Expressions2
{
    /// <summary>
    /// Splits one activity's item count into batches. remaining counts the items not yet done,
    /// including the current batch. batchIndex is the 1-based batch now running and batchCount is
    /// the total number of batches. A NaN startTime means the processor has not started.
    /// </summary>
    internal class ItemProcessor
    {
        private ProcessingSegment segment;
        private ActivityRunSpace activity;
        private double startTime;
        private double elapsed;
        private int batchSize;
        private int remaining;
        private int batchCount;
        private int batchIndex;
        private double batchStartTime;
        private double duration;
        private double lastDuration;
        private double pendingTime;
        public ItemProcessor()
        {
            segment = null;
            activity = null;
            startTime = double.NaN;
            elapsed = 0;
            remaining = 0;
            batchSize = 0;
            batchCount = 0;
            batchIndex = 0;
            batchStartTime = double.NaN;
            duration = double.NaN;
            lastDuration = double.NaN;
            pendingTime = 0;
        }
        internal void Bind(ProcessingSegment owner, ActivityRunSpace runSpace)
        {
            segment = owner;
            activity = runSpace;
        }
        internal void Start(TokenRunSpace token)
        {
            startTime = activity.GetTimeSource().d();
            // With 10 items and a batch size of 4, batchCount is ceil(10/4) = 3 and the batches
            // run 4, 4 and then 2. With 3 items and a batch size of 4, the single batch is reduced
            // to 3.
            batchSize = activity.GetBatchCount(token, this, false);
            if (batchSize > 0)
            {
                remaining = segment.GetStartIndex();
                batchCount = (int)Math.Ceiling((double)remaining / batchSize);
                if (batchCount == 1)
                {
                    batchSize = remaining;
                }
                batchIndex = 1;
                batchStartTime = activity.GetTimeSource().d();
            }
            // A nonpositive batch size, or a count of 0 items, zeroes all batch fields. remaining
            // 0 then makes IsFinished true straight after Start.
            if (batchSize <= 0 || batchCount <= 0)
            {
                batchSize = 0;
                remaining = 0;
                batchIndex = 0;
                batchCount = 0;
            }
            duration = activity.GetComparisonDuration(token, this, false);
            // lastDuration takes the value the activity had cached from before, or the fresh
            // duration when nothing was cached yet. The cache is then overwritten with the new
            // duration.
            lastDuration = activity.GetCachedDuration();
            if (double.IsNaN(lastDuration))
            {
                lastDuration = duration;
            }
            activity.SetCachedDuration(duration);
            segment.GetOwner().GetModelContext().GetResourceState().A(false);
        }
        /// <summary>
        /// Called once per finished batch. Tracing 10 items in batches of 4: the first call leaves
        /// remaining 6 and batchIndex 2. The second reaches batch 3 and sets batchSize to the 2
        /// items left. The third takes the else branch and sets remaining to 0.
        /// </summary>
        internal void Advance()
        {
            elapsed += activity.GetTimeSource().d() - (startTime + elapsed);
            if (batchIndex < batchCount)
            {
                remaining -= batchSize;
                batchIndex++;
                batchStartTime = activity.GetTimeSource().d();
                if (batchIndex == batchCount)
                {
                    batchSize = remaining;
                }
            }
            else
            {
                remaining = 0;
            }
            segment.GetOwner().GetModelContext().GetResourceState().A(false);
        }
        public ProcessingSegment GetSegment() => segment;
        public ActivityRunSpace GetActivity() => activity;
        public ActivityRunSpace B() => GetActivity();
        public double GetStartTime() => startTime;
        public int GetBatchSize() => batchSize;
        public int GetBatchIndex() => batchIndex;
        public double GetBatchStartTime() => batchStartTime;
        public int GetBatchCount() => batchCount;
        public int C() => GetBatchSize();
        public int c() => GetBatchIndex();
        public int d() => GetBatchCount();
        public bool IsStarted()
        {
            if (double.IsNaN(startTime))
            {
                return false;
            }
            return true;
        }
        public bool IsFinished() => IsStarted() && remaining == 0;
        public double GetDuration() => duration;
        public double GetLastDuration() => lastDuration;
        public double GetPendingTime() => pendingTime;
        public double g() => ComputeActivityTime();
        /// <summary>
        /// Returns NaN when no batch is active (batchIndex 0, which includes a Start that zeroed
        /// the batches). Otherwise it asks the activity for this processor's duration through a
        /// proxy built for the segment's entity, passing the context's randomness setting, and
        /// disposes the proxy afterwards.
        /// </summary>
        public double ComputeActivityTime()
        {
            double result;
            if (batchIndex > 0)
            {
                using (ElementRunSpaceProxy proxy = activity.GetRunSpaceContext().GetRunSpacePool().A(segment.GetContext(), activity.ParentObjectRunSpace2, activity.ParentObjectRunSpace2, null))
                {
                    result = activity.GetDuration(proxy, this, activity.GetRunSpaceContext().GetRandomnessDisabled());
                }
            }
            else
            {
                return double.NaN;
            }
            return result;
        }
        /// <summary>
        /// Returns an estimate of this activity's time and sets endTime to when it would end,
        /// without calling Advance. A finished processor reports its actual elapsed time. A started
        /// one counts the time since startTime and then adds the batches for remaining. An
        /// unstarted one first overwrites its count, batch fields and durations the way Start does,
        /// but with true as the last argument.
        /// </summary>
        public double Process(IRunSpaceContext runSpace, bool includeSchedule, double time, out double endTime)
        {
            double total = 0;
            endTime = time;
            if (IsFinished())
            {
                endTime = startTime + elapsed;
                return elapsed;
            }
            if (IsStarted())
            {
                endTime = activity.GetTimeSource().d();
                total += endTime - startTime;
            }
            else
            {
                // Before StartAt the segment has no fixed count, so the owner's count is evaluated
                // here; after StartAt the segment's start count is used.
                if (!segment.IsStarted())
                {
                    remaining = segment.GetOwner().EvaluateCount(runSpace, true);
                }
                else
                {
                    remaining = segment.GetStartIndex();
                }
                batchSize = activity.GetBatchCount(runSpace, this, true);
                if (batchSize > 0)
                {
                    batchCount = (int)Math.Ceiling((double)remaining / batchSize);
                }
                else
                {
                    batchCount = 0;
                }
                if (batchCount == 1)
                {
                    batchSize = remaining;
                }
                duration = activity.GetComparisonDuration(runSpace, this, true);
                lastDuration = activity.GetCachedDuration();
                if (double.IsNaN(lastDuration))
                {
                    lastDuration = duration;
                }
            }
            double totalBefore = total;
            if (batchCount > 0)
            {
                int remainder;
                // Full batches times one batch duration, plus one shorter batch for any leftover.
                // For example, 10 items in batches of 4 give 2 × duration(4) + duration(2).
                double batchTime = Math.DivRem(remaining, batchSize, out remainder) * activity.GetDuration(runSpace, this, true);
                if (remainder > 0)
                {
                    // batchSize is switched to the leftover only for the GetDuration call, which
                    // receives this processor, and is restored right after.
                    int fullBatchSize = batchSize;
                    batchSize = remainder;
                    batchTime += activity.GetDuration(runSpace, this, true);
                    batchSize = fullBatchSize;
                }
                total += batchTime;
                // With a schedule, the timeline is walked from time. Entries whose A() is positive
                // use up batchTime by their B(). The other entries add their B() to total without
                // using any of batchTime, so they lengthen the estimate. An infinite total ends
                // the walk.
                if (includeSchedule && segment.GetTimeline() != null)
                {
                    TimelineSegment timeline = segment.GetTimeline().GetTimeline(time);
                    while (batchTime > 0)
                    {
                        TimelineEntry entry = timeline.b();
                        if (entry.A() > 0)
                        {
                            if (entry.B() >= batchTime)
                            {
                                batchTime = 0;
                            }
                            else
                            {
                                batchTime -= entry.B();
                            }
                        }
                        else
                        {
                            total += entry.B();
                            if (double.IsPositiveInfinity(total))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // Only the newly estimated part moves endTime. For a processor started at 50 with a
            // reading of 60, endTime is 60 and total is 10. Another 10 from the batches makes
            // total 20 and endTime 70.
            endTime += total - totalBefore;
            return total;
        }
        /// <summary>
        /// Drops the segment and activity references and restores the constructor's values, so a
        /// processor kept for reuse holds nothing from its last run.
        /// </summary>
        internal void Clear()
        {
            segment = null;
            activity = null;
            startTime = double.NaN;
            elapsed = 0;
            batchSize = 0;
            remaining = 0;
            batchCount = 0;
            batchIndex = 0;
            batchStartTime = double.NaN;
            duration = double.NaN;
            lastDuration = double.NaN;
            pendingTime = 0;
        }
    }
}
