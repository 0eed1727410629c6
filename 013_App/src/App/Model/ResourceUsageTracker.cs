/*
 * Turns allocation events into records in a ResourceUsageLog and keeps track of which records are
 * still open. Track opens a record for a resource, target and list-reference key, or adds units to
 * the record already open for that key. Update releases units against the matching open entry, and
 * when the exact key is missing it falls back to a single match on resource and target. Once the
 * log reaches maxRecords, tracking stops for good and a callback runs once. At simulation end each
 * open entry is closed and tracked again at the end time.
 */
namespace App.Model {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using App.Bindings;
    using App.Elements;
    using App.Expressions2;
    using App.Expressions3;
    using App.Facility;
    using App.Properties;
    using Csv;

    /// <summary>
    /// 跟踪资源与节点之间的占用关系。
    /// </summary>
    internal class ResourceUsageTracker : ISimulationEndListener {
        /// <summary>
        /// Once set, it is never cleared, and Track and Update return immediately after that.
        /// </summary>
        private bool limitReached;        // 已达到记录数上限

        private readonly ResourceUsageLog log;
        private readonly ResourceLogExpressionList expressions;
        private readonly IUnitContext unitContext;
        private readonly int maxRecords;
        private readonly Action onLimitReached;

        /// <summary>
        /// Open records, each paired with the source object passed to Track so that
        /// NotifySimulationEnded can release and track them again.
        /// </summary>
        private readonly Dictionary<TrackingKey, Tuple<ResourceUsageRecord, ObjectRunSpace>> entries = new Dictionary<TrackingKey, Tuple<ResourceUsageRecord, ObjectRunSpace>>();

        public ResourceUsageTracker(ResourceUsageLog log, ResourceLogExpressionList expressions, IUnitContext unitContext, int maxRecords = int.MaxValue, Action onLimitReached = null) {
            this.log = log;
            this.expressions = expressions;
            this.unitContext = unitContext;
            this.maxRecords = maxRecords;
            this.onLimitReached = onLimitReached;
        }

        /// <summary>
        /// When the key already has an open record, the units are added to it and no new row is
        /// created. The record limit is checked only in Update, so the log can grow past maxRecords
        /// until the next Update call.
        /// </summary>
        public void Track(ObjectRunSpace source, ObjectRunSpace resource, ObjectRunSpace target, int taskId, int units, DateTime time, ListReference2 mode, ListReference2 secondaryList, ElementRunSpace element, ObjectRunSpace related, ConversionContext context) {
            if (this.limitReached) {
                return;
            }
            var key = new TrackingKey(resource, target, mode);
            Tuple<ResourceUsageRecord, ObjectRunSpace> entry = null;
            if (this.entries.TryGetValue(key, out entry)) {
                entry.Item1.RecordUnitsChange(units, time, this.expressions, source, resource, target);
                return;
            }
            var record = new ResourceUsageRecord(resource, target, taskId, units, time, this.expressions, source, this.unitContext, mode, secondaryList, element, related, context);
            this.log.Add(record);
            this.entries[key] = new Tuple<ResourceUsageRecord, ObjectRunSpace>(record, source);
        }

        public void Update(ObjectRunSpace source, ObjectRunSpace resource, ObjectRunSpace target, int units, DateTime time, ListReference2 mode) {
            if (this.limitReached) {
                return;
            }
            var key = new TrackingKey(resource, target, mode);
            Tuple<ResourceUsageRecord, ObjectRunSpace> entry = null;
            if (this.entries.TryGetValue(key, out entry)) {
                this.Release(source, resource, target, units, time, key, entry);
            } else {
                // With an unbound mode, any open entry on the same resource and target qualifies.
                // With a bound mode, entries whose mode is unbound are excluded first, and every
                // entry on that resource and target is considered only if none remain. Units are
                // released only when exactly one candidate is left, so an ambiguous match releases
                // nothing.
                var candidates = this.entries.Keys.Where(k => mode.IsUnbound()
                    ? ReferenceEquals(k.Target(), target) && ReferenceEquals(k.Resource(), resource)
                    : ReferenceEquals(k.Target(), target) && ReferenceEquals(k.Resource(), resource) && !k.Mode().IsUnbound()).ToArray();
                if (candidates.Length == 0 && !mode.IsUnbound()) {
                    candidates = this.entries.Keys.Where(k => ReferenceEquals(k.Target(), target) && ReferenceEquals(k.Resource(), resource)).ToArray();
                }
                if (candidates.Length == 1) {
                    key = candidates[0];
                    if (this.entries.TryGetValue(key, out entry)) {
                        this.Release(source, resource, target, units, time, key, entry);
                    }
                }
            }

            // Checked after every Update, including ones that matched nothing. Example: with
            // maxRecords 100, the first Update that sees 100 rows sets the flag and invokes the
            // callback once.
            if (this.log.Count >= this.maxRecords && !this.limitReached) {
                this.limitReached = true;
                this.onLimitReached?.Invoke();
            }
        }

        /// <summary>
        /// When TryReleaseUnits reports the release, a record whose start equals its end is removed
        /// from the log as zero-length, located by reference. The entry is dropped either way, so
        /// the next Track on that key starts a new record.
        /// </summary>
        private void Release(ObjectRunSpace source, ObjectRunSpace resource, ObjectRunSpace target, int units, DateTime time, TrackingKey key, Tuple<ResourceUsageRecord, ObjectRunSpace> entry) {
            var record = entry.Item1;
            if (record.TryReleaseUnits(units, time, this.expressions, source, resource, target)) {
                if (record.StartTime == record.EndTime) {
                    var index = SequenceHelper.FindIndex<ResourceUsageRecord>(this.log, r => ReferenceEquals(r, record));
                    if (index != -1) {
                        this.log.RemoveAt(index);
                    }
                }
                this.entries.Remove(key);
            }
        }

        /// <summary>
        /// Calls RecordState on every open record for this resource, whatever its target or mode,
        /// and passes force through.
        /// </summary>
        public void ClearOwner(ObjectRunSpace resource, DateTime time, bool force = false) {
            foreach (var entry in this.entries) {
                if (ReferenceEquals(entry.Key.Resource(), resource)) {
                    entry.Value.Item1.RecordState(resource, time, force);
                }
            }
        }

        public bool NotifySimulationEnded(DateTime time, ConversionContext context) {
            // The snapshot is sorted by start time and then by resource and target display names,
            // so entries close in a fixed order. The array also lets Update and Track change the
            // dictionary safely during the loop.
            var openEntries = this.entries.Select(e => e).OrderBy(e => e.Value.Item1.StartTime).ThenBy(e => e.Key.Resource().DisplayName).ThenBy(e => e.Key.Target().DisplayName).ToArray();
            foreach (var openEntry in openEntries) {
                var resource = openEntry.Key.Resource();
                var target = openEntry.Key.Target();
                var mode = openEntry.Key.Mode();
                var source = openEntry.Value.Item2;
                var units = openEntry.Value.Item1.currentUnitsOwned;
                var taskId = openEntry.Value.Item1.TaskId;
                this.ClearOwner(resource, time, true);   // 强制产生使用超时记录
                // Releases the record at the end time with its current units, and Track then
                // reopens the same key with the same task id and units.
                this.Update(source, resource, target, units, time, mode);
                this.Track(source, resource, target, taskId, units, time, mode, ListReference2.Empty, null, null, context);
            }
            return openEntries.Length > 0;
        }

        /// <summary>
        /// 将资源、目标节点与列表引用组合为不可变的键。
        /// </summary>
        private readonly struct TrackingKey : IEquatable<TrackingKey> {

            private readonly ObjectRunSpace target;
            private readonly ObjectRunSpace resource;
            private readonly ListReference2 mode;

            public TrackingKey(ObjectRunSpace resource, ObjectRunSpace target, ListReference2 mode) {
                this.target = target;
                this.resource = resource;
                this.mode = mode;
            }

            public ObjectRunSpace Resource() {
                return this.resource;
            }

            public ObjectRunSpace Target() {
                return this.target;
            }

            public ListReference2 Mode() {
                return this.mode;
            }

            /// <inheritdoc/>
            public override int GetHashCode() {
                // XOR of the three parts' hash codes.
                return this.resource.GetHashCode() ^ this.target.GetHashCode() ^ this.mode.GetHashCode();
            }

            /// <inheritdoc/>
            public override bool Equals(object obj) {
                var other = (TrackingKey)obj;
                // Compares the target by display name, the resource by reference and the mode with
                // Equals. An argument that is not a TrackingKey throws on the cast.
                return other.target.DisplayName == this.target.DisplayName && ReferenceEquals(other.resource, this.resource) && other.mode.Equals(this.mode);
            }

            public bool Equals(TrackingKey other) {
                // Dictionary lookups use this overload through
                // EqualityComparer<TrackingKey>.Default, and it compares target and resource by
                // reference.
                return ReferenceEquals(other.target, this.target) && ReferenceEquals(other.resource, this.resource);
            }
        }
    }
}
