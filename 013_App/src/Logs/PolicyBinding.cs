using System.Linq;

using App.Bindings;
using App.Facility;
using App.Inventory;
using AutoCompleteProviders;
using GalteZa.Extensions;

namespace Logs
{
    /// <summary>
    /// Encapsulates the properties and methods for the ReplenishmentPolicyProperty object.
    /// </summary>
    internal readonly struct PolicyBinding
    {
        /// <summary>
        /// An instance of ReplenishmentPolicyProperty whose property values are at their defaults.
        /// </summary>
        public static readonly PolicyBinding Empty = new PolicyBinding();

        /// <summary>
        /// Instantiates a new instance of the replenishment policy property.
        /// </summary>
        /// <param name="replenishmentPolicyRunSpace">The replenishment policy object.</param>
        /// <param name="replenishmentPolicy">The replenishment policy object..</param>
        public PolicyBinding(ReplenishmentPolicyAdapter replenishmentPolicyRunSpace, IReplenishmentPolicy replenishmentPolicy)
        {
            // The default instance (Empty) leaves both fields null. DisplayName then falls back to
            // NoneText, and ReplenishmentPolicy returns null.
            policy = replenishmentPolicy;

            policyRunSpace = replenishmentPolicyRunSpace;
        }

        /// <summary>
        /// Gets a value indicating the hierarchical name of the replenishment policy object.
        /// </summary>
        /// <returns>The HierarchicalName property value.</returns>
        public string DisplayName()
        {
            return policyRunSpace?.ParentName ?? NoneText;
        }

        /// <summary>
        /// Gets a value indicating the replenishment policy object.
        /// </summary>
        public IReplenishmentPolicy ReplenishmentPolicy
        {
            get
            {
                return policy;
            }
        }

        /// <summary>
        /// Fetches the corresponding objects for this property from the run spaces corresponding
        /// to the input run spaces.
        /// </summary>
        /// <param name="runSpace">The run space under which the replenishment policy object is searched.</param>
        /// <param name="policyInstance">The replenishment policy instance that resolves the policy object.</param>
        /// <returns>The ReplenishmentPolicyProperty on the target object.</returns>
        public static PolicyBinding Create(IRunSpaceContext runSpace, ReplenishmentPolicyInstance policyInstance)
        {
            ObjectRunSpace parent = runSpace.ParentObjectRunSpace;

            // Resolve receives parent both by value and by ref, so it may overwrite the local
            // variable. The result is cast with as, so any resolved object that is not an adapter
            // becomes null.
            ReplenishmentPolicyAdapter adapter = policyInstance.GetReferencedItem(runSpace, parent, ref parent) as ReplenishmentPolicyAdapter;

            // When nothing resolves, the binding is built with null for both fields and behaves
            // like Empty.
            IReplenishmentPolicy resolvedPolicy = adapter != null ? adapter.GetPolicy() : null;

            return new PolicyBinding(adapter, resolvedPolicy);
        }

        /// <summary>
        /// Returns a string that represents the current value.
        /// </summary>
        /// <returns>A string that represents the current value.</returns>
        public override string ToString()
        {
            return this.DisplayName();
        }

        /// <summary>
        /// The default string to display when the replenishment policy run space is null.
        /// </summary>
        private const string NoneText = "<none>";

        /// <summary>
        /// The replenishment policy for this replenishment policy property.
        /// </summary>
        private readonly IReplenishmentPolicy policy;

        /// <summary>
        /// The replenishment policy run space for this replenishment policy property.
        /// </summary>
        private readonly ReplenishmentPolicyAdapter policyRunSpace;
    } // eom
}
