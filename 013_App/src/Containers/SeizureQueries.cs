/*
 * Static queries over sequences of ResourceSeizure records. AggregateSeizures reduces the
 * AccumulatedCost values to one number. The other methods look up records by target resource or by
 * seized resource. A null sequence is treated as empty, giving -1, null, 0 or NaN depending on the
 * method. Resource matches compare references through object casts, so any overloaded equality on
 * ObjectRunSpace is bypassed.
 */
using System;
using System.Collections.Generic;
using App.Containers;
using App.Facility;
using App.Tokens;
using Dorvetec.DorvetecEnums;

namespace Containers
{
    static class SeizureQueries
    {

        /// <summary>
        /// NaN costs are skipped entirely. Example: costs 2, NaN and 5 give nFound 2 and dSum 7, so
        /// Average is 3.5, Count 2, Maximum 5, Minimum 2 and Sum 7. With no usable costs, Count
        /// returns 0 and every other type returns NaN.
        /// </summary>
        public static double AggregateSeizures(IEnumerable<ResourceSeizure> vParticipationInstances, AggregateEfficiencyType aggregateEfficiencyType)
            {
            // None returns NaN before the sequence is read.
            if(aggregateEfficiencyType == AggregateEfficiencyType.None)
                {
                return System.Double.NaN;
                }

            int nFound = 0;
            double dSum = 0;
            // The extreme starting values let the first non-NaN cost replace both dMax and dMin.
            double dMax = System.Double.MinValue;
            double dMin = System.Double.MaxValue;

            if(vParticipationInstances != null)
                {
                foreach(ResourceSeizure pi in vParticipationInstances)
                    {
                    if(!System.Double.IsNaN(pi.AccumulatedCost()))
                        {
                        nFound++;
                        dSum += pi.AccumulatedCost();
                        if(pi.AccumulatedCost() > dMax)
                            {
                            dMax = pi.AccumulatedCost();
                            }

                        if(pi.AccumulatedCost() < dMin)
                            {
                            dMin = pi.AccumulatedCost();
                            }
                        }
                    }
                }

            switch(aggregateEfficiencyType)
                {
                case AggregateEfficiencyType.Average:
                    if(nFound == 0)
                        {
                        return System.Double.NaN;
                        }
                    else
                        {
                        return dSum / nFound;
                        }
                case AggregateEfficiencyType.Count:
                    // use count even if 0 found
                    return nFound;
                case AggregateEfficiencyType.Maximum:
                    if(nFound == 0)
                        {
                        return System.Double.NaN;
                        }
                    else
                        {
                        return dMax;
                        }
                case AggregateEfficiencyType.Minimum:
                    if(nFound == 0)
                        {
                        return System.Double.NaN;
                        }
                    else
                        {
                        return dMin;
                        }
                case AggregateEfficiencyType.Sum:
                    if(nFound == 0)
                        {
                        return System.Double.NaN;
                        }
                    else
                        {
                        return dSum;
                        }
                }

            // Reached only for enum values the switch does not handle.
            return System.Double.NaN;
            }

        /// <summary>
        /// Zero-based position of the first record whose target is this exact instance, or -1 if
        /// none matches.
        /// </summary>
        public static int IndexOfTarget(ObjectRunSpace assigningObject, IEnumerable<ResourceSeizure> vParticipationInstances)
            {
            if(vParticipationInstances == null)
                {
                return -1;
                }

            int index = 0;
            foreach(ResourceSeizure pi in vParticipationInstances)
                {
                // Reference comparison, so a different object that compares as equal does not
                // match.
                if((object)pi.TargetResource() == (object)assigningObject)
                    {
                    return index;
                    }

                index++;
                }

            return -1;
            }

        /// <summary>
        /// First match only; later records for the same target are ignored. A null result can mean
        /// no match or a match whose allocation is null.
        /// </summary>
        public static TransferNode AllocationFor(ObjectRunSpace assigningObject, IEnumerable<ResourceSeizure> vParticipationInstances)
            {
            if(vParticipationInstances == null)
                {
                return null;
                }

            foreach(ResourceSeizure pi in vParticipationInstances)
                {
                if((object)pi.TargetResource() == (object)assigningObject)
                    {
                    return pi.Allocation();
                    }
                }

            return null;
            }

        /// <summary>
        /// Same first-match rule as AllocationFor; the queue may already be null if it completed.
        /// </summary>
        public static TokenRunSpace QueueFor(ObjectRunSpace assigningObject, IEnumerable<ResourceSeizure> vParticipationInstances)
            {
            if(vParticipationInstances == null)
                {
                return null;
                }

            foreach(ResourceSeizure pi in vParticipationInstances)
                {
                if((object)pi.TargetResource() == (object)assigningObject)
                    {
                    return pi.Queue();
                    }
                }

            return null;
            }

        /// <summary>
        /// Unlike the lookups above, this adds up Units for every matching record, e.g. units 3 and
        /// 2 on the same target give 5.0; no match gives 0.
        /// </summary>
        public static double TotalUnitsFor(ObjectRunSpace assigningObject, IEnumerable<ResourceSeizure> vParticipationInstances)
            {
            if(vParticipationInstances == null)
                {
                return 0;
                }

            double dCost = 0.0;
            foreach(ResourceSeizure pi in vParticipationInstances)
                {
                if((object)pi.TargetResource() == (object)assigningObject)
                    {
                    dCost += pi.Units();
                    }
                }

            return dCost;
            }

        /// <summary>
        /// Same as IndexOfTarget but compares SeizedResource, which is stored separately from
        /// TargetResource and can point to a different object.
        /// </summary>
        public static int IndexOfSeizedResource(ObjectRunSpace assigningObject, IEnumerable<ResourceSeizure> vParticipationInstances)
            {
            if(vParticipationInstances == null)
                {
                return -1;
                }

            int index = 0;
            foreach(ResourceSeizure pi in vParticipationInstances)
                {
                if((object)pi.SeizedResource() == (object)assigningObject)
                    {
                    return index;
                    }

                index++;
                }

            return -1;
            }
    }
}
