/*
 * Indexes dependency rows into per-resource lookup tables and answers whether an entity type may
 * currently proceed on a resource, optionally at a seize location. Each candidate key, an entity
 * name plus a normalized location, owns a list that holds the followed entity's name once per
 * PriorUsageCount. An inverse table, keyed by the followed entity, holds those very same list
 * objects. RemoveFollower, reached through GetLookupResult, therefore shrinks exactly the lists
 * that EvaluateDependency reads, and a candidate counts as satisfied once its list is empty. Rows
 * from the constructor go to an object-scoped table; rows indexed with scopeToState go to a
 * state-scoped table, which is consulted first and is cleared as a whole once all its lists are
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Model;

namespace App.Bindings
{
    internal sealed class DependencyLookup
    {
        /// <summary>
        /// Read only by the constructor; rows added to the list later reach these tables only if
        /// they are passed to IndexDependency.
        /// </summary>
        private readonly DependencyBindingList m_dependencyTable;

        /// <summary>
        /// Maps resource or list name, then candidate key, to the followed entity names, with one
        /// entry per remaining prior usage; the constructor fills it.
        /// </summary>
        private readonly Dictionary<string, Dictionary<EntityKey, List<string>>> m_objectTypeDependencyMapping = new Dictionary<string, Dictionary<EntityKey, List<string>>>();

        /// <summary>
        /// Same shape as the object table, but only IndexDependency with scopeToState fills it;
        /// EvaluateDependency checks it first while it holds any resource.
        /// </summary>
        private readonly Dictionary<string, Dictionary<EntityKey, List<string>>> m_stateTypeDependencyMapping = new Dictionary<string, Dictionary<EntityKey, List<string>>>();

        /// <summary>
        /// Per resource, the followed-entity keys that have no list of their own in the state
        /// table; these keys are reported as satisfied while other candidates still wait.
        /// </summary>
        private readonly Dictionary<string, HashSet<EntityKey>> m_stateTypeDependencyCandidateIndependentMapping = new Dictionary<string, HashSet<EntityKey>>();

        /// <summary>
        /// Maps a followed-entity key to the candidates waiting on it; both scopes write here, and
        /// each group's list is the same instance as the forward table's list.
        /// </summary>
        private readonly Dictionary<string, Dictionary<EntityKey, List<FollowerGroup>>> m_inverseDependencies = new Dictionary<string, Dictionary<EntityKey, List<FollowerGroup>>>();

        /// <summary>
        /// Pairs a candidate name with that candidate's forward list; copying the struct still
        /// refers to the same list, so removals made through a copy are seen by EvaluateDependency.
        /// </summary>
        private struct FollowerGroup
        {
            private readonly List<string> m_candidates;
            private readonly string m_resource;

            public FollowerGroup(string resource, List<string> candidates)
            {
                m_resource = resource;
                m_candidates = candidates;
            }

            public readonly List<string> GetFollowers()
            {
                return m_candidates;
            }

            public readonly string GetCandidateName()
            {
                return m_resource;
            }
        }

        /// <summary>
        /// Every row is indexed with scopeToState false, so only the object-scoped table is built
        /// here.
        /// </summary>
        public DependencyLookup(DependencyBindingList dependencyTable)
        {
            this.m_dependencyTable = dependencyTable;
            foreach (var dependency in this.m_dependencyTable)
            {
                IndexDependency(dependency);
            }
        }

        /// <summary>
        /// Appends FollowsEntity to the candidate's list PriorUsageCount times. For example,
        /// candidate A following B with a count of 2 at location L gives key (A, L) the list [B,
        /// B]. A second row for the same key extends that same list.
        /// </summary>
        internal void IndexDependency(ResourceAllocationDependency scopedDependency, bool scopeToState = false)
        {
            // An incomplete row adds no rule at all, not even an empty list.
            if (string.IsNullOrWhiteSpace(scopedDependency.ResourceOrListName)
                || string.IsNullOrWhiteSpace(scopedDependency.CandidateEntity)
                || string.IsNullOrWhiteSpace(scopedDependency.FollowsEntity))
            {
                return;
            }

            var dependencyMapping = scopeToState ? m_stateTypeDependencyMapping : m_objectTypeDependencyMapping;

            var resourceName = scopedDependency.ResourceOrListName;
            if (!dependencyMapping.TryGetValue(resourceName, out var resourceMapping))
            {
                resourceMapping = new Dictionary<EntityKey, List<string>>();
                dependencyMapping[resourceName] = resourceMapping;
            }

            var seizeLocationName = scopedDependency.SeizeLocation;

            var candidateName = scopedDependency.CandidateEntity;
            var candidateKey = new EntityKey(candidateName, seizeLocationName);

            if(!resourceMapping.TryGetValue(candidateKey, out var mappedByCandidate))
            {
                mappedByCandidate = new List<string>();
                resourceMapping[candidateKey] = mappedByCandidate;
            }
            // PriorUsageCount cannot be set below 1, so each indexed row adds at least one entry.
            mappedByCandidate.AddRange(Enumerable.Repeat(scopedDependency.FollowsEntity, scopedDependency.PriorUsageCount));

            if (scopeToState)
            {
                if (!this.m_stateTypeDependencyCandidateIndependentMapping.TryGetValue(resourceName, out var candidateIndependentEntry))
                {
                    candidateIndependentEntry = new HashSet<EntityKey>();
                    this.m_stateTypeDependencyCandidateIndependentMapping[resourceName] = candidateIndependentEntry;
                }

                // The candidate now has a list of its own, so it can no longer count as
                // independent.
                candidateIndependentEntry.Remove(candidateKey);

                var dependencyEntityKey = new EntityKey(scopedDependency.FollowsEntity, seizeLocationName);
                // Order matters here: a followed entity is added as independent only while it has
                // no list of its own, and it is taken out again at the line above if a later row
                // makes it a candidate.
                if (resourceMapping.ContainsKey(dependencyEntityKey))
                {
                    candidateIndependentEntry.Remove(dependencyEntityKey);
                }
                else
                {
                    candidateIndependentEntry.Add(dependencyEntityKey);
                }             
            }

            if (!this.m_inverseDependencies.TryGetValue(resourceName, out var inverseResourceMapping))
            {
                inverseResourceMapping = new Dictionary<EntityKey, List<FollowerGroup>>();
                this.m_inverseDependencies[resourceName] = inverseResourceMapping;

            }

            // Keyed by the followed entity, so a report for that entity finds every candidate that
            // waits on it.
            var preCandidateKey = new EntityKey(scopedDependency.FollowsEntity, seizeLocationName);
            if (!inverseResourceMapping.TryGetValue(preCandidateKey, out var inverseDependencies))
            {
                inverseDependencies = new List<FollowerGroup>();
                inverseResourceMapping[preCandidateKey] = inverseDependencies;
            }

            // The group stores mappedByCandidate itself, not a copy, which ties inverse removals
            // to the forward table.
            inverseDependencies.Add(new FollowerGroup(scopedDependency.CandidateEntity, mappedByCandidate));
        }

        /// <summary>
        /// Tries the location-specific answer first, then the answer without a location, and treats
        /// "no rule" as satisfied. With only a location-less rule "A waits on B", asking for A at L
        /// finds no (A, L) key, falls back to (A, empty) and returns false until B has been
        /// removed.
        /// </summary>
        public bool IsSatisfied(string entityType, string resourceName, string seizeLocationName)
        {
            var result = EvaluateDependency(entityType, resourceName, seizeLocationName);
            if (result.HasValue)
            {
                return result.Value;
            }

            result = EvaluateDependency(entityType, resourceName, null);
            return !result.HasValue || result.Value;
        }
        /// <summary>
        /// Returns true when a rule exists and is met, false when it is still pending, and null
        /// when no rule covers the key.
        /// </summary>
        public bool? EvaluateDependency(string entityType, string resourceName, string seizeLocationName)
        {
            if(m_stateTypeDependencyMapping?.Count > 0)
            {
                if (m_stateTypeDependencyMapping.TryGetValue(resourceName, out var stateMapping))
                {
                    List<string> followees = null;
                    EntityKey key = new EntityKey(entityType, seizeLocationName);
                    if (stateMapping.TryGetValue(key, out followees))
                    {
                        // An empty list means every required prior usage has been removed.
                        if (followees.Count == 0)
                        {
                            return true;
                        }

                        return false;
                    }
                    else if (stateMapping.Any(_ => _.Value.Count > 0))
                    {
                        // A followed entity that is not itself a candidate is not held back by
                        // other candidates' pending lists.
                        if (this.m_stateTypeDependencyCandidateIndependentMapping.TryGetValue(resourceName, out var candidateIndependentEntry)
                            && candidateIndependentEntry.Contains(key))
                        {
                            return true;
                        }

                        // At a seize location the lookup without one still follows; without one, pending
                        // rules hold.
                        return seizeLocationName == null ? false : (bool?)null;
                    }
                }
            }

            // Reached when the state table is empty, lacks this resource, or has no pending list
            // for it.
            if (this.m_objectTypeDependencyMapping.TryGetValue(resourceName, out var objectMapping))
            {
                List<string> followees = null;
                EntityKey key = new EntityKey(entityType, seizeLocationName);
                if (objectMapping.TryGetValue(key, out followees))
                {
                    if (followees.Count == 0)
                    {
                        // The met rule is dropped, so this branch returns null for the key
                        // afterwards and IsSatisfied treats that as satisfied.
                        objectMapping.Remove(key);
                        return true;
                    }

                    return false;
                }
            }

            return null;
        }

        /// <summary>
        /// Stops at the first non-empty list; the table is cleared only if every list in every
        /// resource is empty, which lets EvaluateDependency skip its state branch through its Count
        /// check.
        /// </summary>
        private void CheckForEmptyMappings()
        {
            if (this.m_stateTypeDependencyMapping == null) 
            {
                return;
            }

            foreach (var entityClassMapping in this.m_stateTypeDependencyMapping)
            {
                foreach (var mapping in entityClassMapping.Value)
                {
                    if (mapping.Value.Any())
                    {
                        return;
                    }
                }
            }
            this.m_stateTypeDependencyMapping.Clear();
        }

        /// <summary>
        /// Returns Both if either removal emptied some candidate's list, and None otherwise, so
        /// callers can tell whether any rule just became met.
        /// </summary>
        public RuleTarget GetLookupResult(string entityType, string resourceName, string seizeLocationName)
        {
            RuleTarget restrictionsAffected = RuleTarget.None;

            bool objectTypeRestrictionsRemoved = this.RemoveFollower(entityType, resourceName, seizeLocationName);

            // If there is a locationName also check if the seize without location restriction has been cleared
            bool stateTypeRestrictionsRemoved = false;
            if(!string.IsNullOrWhiteSpace(seizeLocationName))
            {
                stateTypeRestrictionsRemoved = this.RemoveFollower(entityType, resourceName, null);
            }

            if(objectTypeRestrictionsRemoved || stateTypeRestrictionsRemoved)
            {
                return RuleTarget.Both;
            }
            return restrictionsAffected;
        }

        /// <summary>
        /// Removes one occurrence of entityType from the list of each candidate waiting on it. It
        /// returns true only if some list went from one entry to none. With a count of 2, the list
        /// [B, B] becomes [B] on the first call (false) and empty on the second call (true).
        /// </summary>
        public bool RemoveFollower(string entityType, string resourceName, string seizeLocationName)
        {
            bool removedDependencies = false;

            var dependencyMapping = this.m_inverseDependencies;

            if (dependencyMapping.TryGetValue(resourceName, out var resourceMapping))
            {
                EntityKey key = new EntityKey(entityType, seizeLocationName);
                if (resourceMapping.TryGetValue(key, out var inverseDependencies))
                {
                    foreach (var inverseDependency in inverseDependencies)
                    {
                        int orginalCount = inverseDependency.GetFollowers().Count;
                        // List.Remove drops only the first match, so each call uses up one prior
                        // usage; on an empty list it changes nothing.
                        inverseDependency.GetFollowers().Remove(entityType);

                        // Because the list must have held exactly one entry before, a call on an
                        // already empty list does not report a change again.
                        if (orginalCount == 1 && inverseDependency.GetFollowers().Count == 0)
                        {
                            // The list that just emptied may have been the last pending one in the
                            // state table.
                            this.CheckForEmptyMappings();
                            removedDependencies = true;
                        }
                    }
                }
            }
            return removedDependencies;
        }

        /// <summary>
        /// Value key of entity name and location; Dictionary's default comparer uses this
        /// IEquatable implementation, so keys with equal strings match.
        /// </summary>
        private struct EntityKey : IEquatable<EntityKey>
        {
            private readonly string m_entityType;
            private readonly string m_location;

            public EntityKey(string entityType, string location)
            {
                this.m_entityType = entityType;
                // Null, empty and whitespace locations all become empty, so a null-location query
                // and a location-less rule share one key.
                this.m_location = string.IsNullOrWhiteSpace(location) ? string.Empty : location;
            }

            public readonly string GetEntityName()
            {
                return this.m_entityType;
            }

            public readonly string GetLocation()
            {
                return this.m_location;
            }

            public override int GetHashCode()
            {
                // Consistent with Equals, because both combine the same two strings.
                return this.GetEntityName().GetHashCode() ^ this.GetLocation().GetHashCode();
            }

            public bool Equals(EntityKey other)
            {
                return this.GetEntityName() == other.GetEntityName()
                    && this.GetLocation() == other.GetLocation();
            }
        }
    }
}
