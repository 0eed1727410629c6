namespace App.Facility
{
    using System;
    using System.Collections.Generic;
    using App.Elements;
    using App.Model;
    using ValueProviders;

    /// <summary>
    /// What FacilityModel.CaptureInitialValues took from an element's initial property values, so
    /// that RestoreInitialValues can put them back (and build the snapshot that undoes that).
    /// </summary>
    internal class InitialValueSnapshot
    {
        /// <summary>
        /// The model the element's definition is, whose node values the snapshot holds.
        /// </summary>
        public FacilityModel Model;

        /// <summary>
        /// Each property definition with the default value it had before the capture.
        /// </summary>
        public readonly List<Tuple<PropertyDefinition, object>> DefaultValues = new List<Tuple<PropertyDefinition, object>>();

        /// <summary>
        /// Per property definition and instance: the values before, the values set, and what
        /// setting them returned (needed to set them back).
        /// </summary>
        public readonly Dictionary<Tuple<PropertyDefinition, ObjectInstance>, Tuple<PendingOperation, PendingOperation, object>> InstanceValues = new Dictionary<Tuple<PropertyDefinition, ObjectInstance>, Tuple<PendingOperation, PendingOperation, object>>();

        /// <summary>
        /// Per external node: its initial values before and after the capture.
        /// </summary>
        public readonly Dictionary<ExternalNode, Tuple<NameValueProperty[], NameValueProperty[]>> NodeValues = new Dictionary<ExternalNode, Tuple<NameValueProperty[], NameValueProperty[]>>();

        /// <summary>
        /// What the defaults loader returned when it updated the defaults; null when it had none.
        /// </summary>
        private object defaults;

        public object GetDefaults()
        {
            return defaults;
        }

        public void SetDefaults(object value)
        {
            defaults = value;
        }
    }
}
