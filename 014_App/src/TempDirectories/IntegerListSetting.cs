using System;
using System.Text.RegularExpressions;
using System.Linq;

namespace TempDirectories
{
    /// <summary>
    /// A setting whose value is a comma-separated list of integers or an expression.
    /// </summary>
    class IntegerListSetting : Bindings2.ErrorDetail
    {
        /// <summary>
        /// The integer values parsed from the raw value.
        /// </summary>
        int[] values;

        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerListSetting" /> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="state">The state.</param>
        public IntegerListSetting(SettingSession session, Bindings2.ProcessItem state) : base(session, state)
        {
            return;
        }

        /// <summary>
        /// Accepts only unsigned digit runs joined by single commas, with no spaces or signs. So
        /// "3,10,42" matches, while "3, 10", "-1" and "3," go to the expression check. A digit run
        /// beyond int range also goes to the expression check.
        /// </summary>
        private static readonly Regex IntegerListPattern = new Regex(@"^\d+(\,\d+)*$", RegexOptions.Compiled, TimeSpan.FromSeconds(5));

        /// <summary>
        /// Validates the raw value and parses it into integers when it is a plain list.
        /// </summary>
        /// <returns>An error message, or null when the value is valid.</returns>
        public override string CompileValue()
        {
            // values is reset first, so an empty, expression or invalid value never leaves a list
            // from an earlier compile in place.
            Clear();
            // Clear parsed values
            values = null;
            // Get raw value
            var value = RawValue(SettingName);
            // Check if no value was specified
            if (string.IsNullOrEmpty(value))
            {
                // An empty value is valid unless the definition requires one.
                return GetDefinition().RequiredValue ? ModelDefinitions.ErrorMessages.RequiredValueMissing() : null;
            }

            // Test for integer list
            if (IntegerListPattern.IsMatch(value) && value.Split(',').All(item => int.TryParse(item, out _)))
            {
                // Process integer value list
                values = value.Split(',').Select(item => { return int.Parse(item); }).ToArray();
                // Return success
                return null;
            }

            // Check value support
            return PerformAssert<SettingSession>(value, Bindings2.ErrorDetail.AssertKind.Expression) ? null : ModelDefinitions.ErrorMessages.InvalidValue();
        }

        /// <summary>
        /// Resolves and returns the integer values.
        /// </summary>
        /// <param name="owner">The object requesting the value.</param>
        /// <param name="info">The destination.</param>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public new int[] ResolveValues(ObjectRuntime.IObjectRunContext owner, global::App.Facility.ObjectRunSpace info, int index)
        {
            // Return result
            return (int[])base.ResolveValues(owner, info, index);
        }

        /// <summary>
        /// Gets the object value.
        /// </summary>
        /// <value>
        /// The object value.
        /// </value>
        public override object GetObjectValue
        {
            // This is null unless the last compile parsed a plain integer list.
            get
            {
                // Return result
                return values;
            }
        }
    }
}
