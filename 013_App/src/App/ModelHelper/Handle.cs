/*
 * Wraps an int value; Zero holds 0, the same value as default(Handle).
 */
using System.Runtime.CompilerServices;

namespace App.ModelHelper
{
    internal struct Handle
    {
        // Fields

        public static readonly Handle Zero = new Handle(0);

        private readonly int value;

        // Constructors

        public Handle(int value)
        {
            this.value = value;
        }

        // Instance methods

        [SpecialName]
        public int GetValue()
        {
            return this.value;
        }
    }
}
