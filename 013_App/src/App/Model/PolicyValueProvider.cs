/*
 * Builds the choice list for the policy property from the policy names found under the stored
 * model context, sorted, with the null option placed first when one was given.
 */
using System.Collections.Generic;
using App.Experimentation;
using System;
using App.Facility;
using AgentStatistics;
using App.Expressions2;

namespace App.Model
{
    class PolicyValueProvider : IValueSource
    {
        private readonly string _nullOption;
        private readonly ModelContext _currentRoot;

        public PolicyValueProvider(string nullOption, ModelContext currentRoot)
        {
            this._nullOption = nullOption;
            this._currentRoot = currentRoot;
        }
    
        public string[] GetValuesUnder(FacilityModel jsNode)
        {
            List<string> results = ReplenishmentPolicyFactory.GetPolicyNames(_currentRoot);
            // Sorting happens before the insert, so the null option stays at index 0. For example,
            // names [B, A] with "None" give [None, A, B].
            results.Sort();

            if (_nullOption != null)
            {
                results.Insert(0, _nullOption);
            }

            return results.ToArray();
        }
    }
}
