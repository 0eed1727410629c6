namespace AddInContexts {
    using System.Runtime.CompilerServices;
    using App.Facility;

    /// <summary>
    /// Tells whether a model's data is held read-only, so that imports into its tables are refused.
    /// A model is held with a reason; an empty reason releases it.
    /// </summary>
    internal class ReadOnlyGuard {

        private static readonly ConditionalWeakTable<FacilityModel, ReadOnlyGuard> guards = new ConditionalWeakTable<FacilityModel, ReadOnlyGuard>();

        public readonly string Reason;

        private ReadOnlyGuard(string reason) {
            Reason = reason;
        }

        /// <summary>
        /// True while the model is held read-only.
        /// </summary>
        public static bool IsReadOnly(FacilityModel model) {
            ReadOnlyGuard guard;
            return model != null && guards.TryGetValue(model, out guard);
        }

        /// <summary>
        /// Holds the model read-only for the reason given, or releases it when the reason is empty.
        /// </summary>
        public static void SetReadOnly(string reason, FacilityModel model) {
            if (model == null)
                return;
            guards.Remove(model);
            if (!string.IsNullOrEmpty(reason))
                guards.Add(model, new ReadOnlyGuard(reason));
        }
    }
}
