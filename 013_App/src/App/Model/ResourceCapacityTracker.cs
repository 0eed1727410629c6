/*
 * Turns resource capacity changes during a simulation into time-spanned records in a
 * ResourceCapacityLog, keeping one open record per resource. UpdateRecord compares the resource's
 * current capacities with its open record. It then does nothing, edits or folds back a record that
 * began at the same instant, or closes the open record and starts a new one linked to it. At
 * simulation end, every open record is forced through the same path.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using App.Bindings;
using App.Expressions2;
using App.Expressions3;
using App.Facility;
using Csv;

#endregion

namespace App.Model
{
		internal class ResourceCapacityTracker : ISimulationEndListener
		{
		    private readonly ResourceCapacityLog log;
		    private readonly CapacityLogExpressionCollection expressions;
		    private readonly IUnitContext unitContext;
		    /// <summary>
		    /// Maps each resource to its open record and the source that opened it; that source is
		    /// passed back in when the record is forced closed at simulation end.
		    /// </summary>
		    private Dictionary<ObjectRunSpace, Tuple<ResourceCapacityRecord,ObjectRunSpace>> openRecords = new Dictionary<ObjectRunSpace, Tuple<ResourceCapacityRecord, ObjectRunSpace>>();

		    public ResourceCapacityTracker(ResourceCapacityLog log, CapacityLogExpressionCollection expressions, IUnitContext unitContext)
		    {
		        this.log = log;
		        this.expressions = expressions;
		        this.unitContext = unitContext;
		    }

		    /// <summary>
		    /// Example: a record opened at t=0 has allocated 0, and at t=5 allocated becomes 1, so
		    /// the t=0 record gets end time 5 and a new record from 5 is added with it as parent.
		    /// If allocated drops back to 0 still at t=5, the new record matches its parent, is
		    /// removed from the log, and the parent is reopened. force skips the unchanged check.
		    /// </summary>
		    public void UpdateRecord(ObjectRunSpace source, ObjectRunSpace resource, DateTime time,ConversionContext context, bool force = false)
		    {
		        double scheduled = resource.GetResourceState().GetScheduledCapacity();
		        double allocated = resource.GetResourceState().GetAllocatedCapacity();
		        double utilized = resource.GetResourceState().GetUtilizedCapacity();

		        ResourceCapacityRecord record = null;

		        if (openRecords.TryGetValue(resource, out var entry))
		        {
		            record = entry.Item1;

		            // Capacities are compared exactly with ==.
		            if (record.CapacityScheduled == scheduled && record.CapacityAllocated == allocated && record.CapacityUtilized == utilized && !force)
		                //Nothing has changed
		                return;

		            if (record.StartTime == time)
		            {
		                if (record.ParentRecord != null && record.ParentRecord.CapacityScheduled == scheduled &&
		                    record.ParentRecord.CapacityAllocated == allocated && record.ParentRecord.CapacityUtilized == utilized)
		                {
		                    //Values match the previous record again,
		                    //no need to keep a record with the same start time

		                    SequenceHelper.Remove(log, record);
		                    openRecords[resource] = new Tuple<ResourceCapacityRecord, ObjectRunSpace>(record.ParentRecord, entry.Item2);
		                    record.Reset();
		                    record.ParentRecord.ClearEndTime();
		                }
		                else
		                {
		                    //Same start time, so the record is updated in place

		                    record.UpdateCapacity(scheduled, allocated, utilized);
		                }

		                return;
		            }
		            
		            // End-time expressions are evaluated as the record closes, before the
		            // replacement opens with it as parent.
		            record.SetEndTime(time,expressions,source,resource);
		            openRecords.Remove(resource);
		        }
		        
		        // For a resource seen for the first time, record is still null here, so the new
		        // record has no parent.
		        record = new ResourceCapacityRecord(resource, scheduled, allocated, utilized, time, expressions, source, record,context);
		        log.Add(record);
		        openRecords[resource] = new Tuple<ResourceCapacityRecord, ObjectRunSpace>(record, source);
		    }
		    
		    /// <summary>
		    /// Each open record is forced at the end time. With unchanged capacities, a closed
		    /// record is followed by a new open one starting at that time, unless it began at that
		    /// same time, in which case it is updated in place or folded back. Returns whether any
		    /// record was open.
		    /// </summary>
		    public bool NotifySimulationEnded(DateTime time, ConversionContext context)
		    {
		        //Make sure we log any of the updated capacity records.
		        
		        var ordered = from kvp in openRecords
		                      orderby kvp.Value.Item1.StartTime, kvp.Key.DisplayName
		                      select kvp;

		        // Ordered by start time, then resource display name, so the new records reach the
		        // log in a fixed order; the query is materialised because UpdateRecord replaces
		        // dictionary entries during the loop.
		        var items = ordered.ToArray(); 
		        
		        foreach (var kvp in items)
		            UpdateRecord(kvp.Value.Item2,kvp.Key,time,context,true);
		        
		        return items.Length > 0;
		    }
		}
}
