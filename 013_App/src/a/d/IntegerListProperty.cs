/*
 * Checks comma-separated integer text entered for a property and keeps the parsed numbers.
 * CompileValue returns null on success or an error message otherwise, and it stores an int array
 * only for a plain digit list. GetObjectValue and the typed A accessor expose the result
 * afterwards.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using App.Experimentation;
using App.Facility;
using App.Model;
using AutoCompleteProviders;

namespace a.d
{
    internal class IntegerListProperty : PropertyInstance
    {
        public IntegerListProperty(TaskListDefinition definition, TableRow row) : base(definition, row)
        {
        }

        public override string CompileValue()
        {
            bc();
            // Cleared first so that empty, rejected or non-list input leaves no array from an
            // earlier call.
            parsedValues = null;
            string text = this.o(HXF);
            if (string.IsNullOrEmpty(text))
            {
                if (Bv().RequiredValue)
                {
                    return AddInContexts.ResourceStrings.RequiredValueMissing();
                }
                return null;
            }
            // The regex alone accepts "99999999999", but TryParse fails on it, so that text falls
            // through to the checks below.
            if (IntegerListPattern.IsMatch(text) && text.Split(',').All((string c) => { int v; return int.TryParse(c, out v); }))
            {
                parsedValues = text.Split(',').Select((string c) =>
                {
                    return int.Parse(c);
                }).ToArray();
                return null;
            }
            // Passing this check gives no error, yet parsedValues stays null.
            if (this.A<TaskListDefinition>(text, PropertyFlags.fbF))
            {
                return null;
            }
            return AddInContexts.ResourceStrings.InvalidNumericValue();
        }

        public int[] A(IRunSpaceContext source, ObjectRunSpace element, int index)
        {
            return (int[])base.A(source, element, index);
        }

        /// <summary>
        /// Null unless the last CompileValue parsed a plain digit list.
        /// </summary>
        public override object GetObjectValue => parsedValues;

        /// <summary>
        /// Digits only, without sign or spaces, e.g. "3,10,42"; a run beyond int range is
        /// not accepted as a list.
        /// </summary>
        private static readonly Regex IntegerListPattern = new Regex("^\\d+(\\,\\d+)*$", RegexOptions.Compiled);

        private int[] parsedValues;
    }
}
