/*
 * Counts hits per step in a dictionary and turns the totals into a CSV text report. RecordHit can
 * be called any number of times before BuildReport, and each report reflects the counts gathered
 * so far, ordered by the step's owner, process and step names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App.Tables;

namespace App.Expressions3
{
    // Record step hit counts
    internal class HitCounter
    {
        // Record a hit on the given step
        public void RecordHit(StepBase step)
        {
            int count = 0;

            // When the step is missing, TryGetValue leaves count at 0, so a first hit stores 1.
            _hitCounts.TryGetValue(step, out count);
            count++;

            _hitCounts[step] = count;

        }

        // Generate CSV of results
        public string BuildReport()
        {
            // Sort the steps
            var records = new List<HitRecord>();

            foreach (KeyValuePair<StepBase, int> entry in _hitCounts)
            {
                records.Add(new HitRecord()
                {
                    Key = entry.Key,
                    HitCount = entry.Value
                });
            }

            // Steps are ordered by process parent name, then by process instance name within one
            // parent, then by step instance name within one process.
            records.Sort((left, right) => left.Key.Process.Parent == right.Key.Process.Parent
                ? left.Key.Process == right.Key.Process ? left.Key.InstanceName.CompareTo(right.Key.InstanceName) :
                left.Key.Process.InstanceName.CompareTo(right.Key.Process.InstanceName)
                : left.Key.Process.Parent.Name.CompareTo(right.Key.Process.Parent.Name));

            var builder = new StringBuilder();
            builder.AppendLine("HitCount,Object,Process,Step");
            foreach (var record in records)
            {
                builder.AppendLine($"{record.HitCount},{record.Key.Process.Parent.Name},{record.Key.Process.InstanceName},{record.Key.InstanceName}");
            }
            return builder.ToString();
        }


        /// <summary>
        /// Keys use StepBase's own equality, so equal steps share one count.
        /// </summary>
        private Dictionary<StepBase, int> _hitCounts = new Dictionary<StepBase, int>();
        private struct HitRecord
        {
            public StepBase Key;

            public int HitCount;
        }
    }
}
