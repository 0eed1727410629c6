using System;
using System.Linq;
using System.Text.RegularExpressions;
using F;
using a.I;
using W;
using x;

namespace a.d
{
    internal class adT : xi
    {
        public adT(ads owner, xN definition) : base(owner, definition)
        {
        }

        public override string CompileValue()
        {
            bA();
            // Cleared first so an empty or rejected entry never leaves an earlier list in
            // GetObjectValue.
            parsedValues = null;
            string text = this.m(HpO);
            if (string.IsNullOrEmpty(text))
            {
                if (BT().RequiredValue)
                {
                    return FO.lQ();
                }
                // Empty and optional passes with no values.
                return null;
            }
            if (IntegerListPattern.IsMatch(text))
            {
                parsedValues = text.Split(',').Select((string c) =>
                {
                    return int.Parse(c);
                }).ToArray();
                return null;
            }
            // A non-list entry still passes if it names something.
            if (this.A<ads>(text, xi.jnm.FXP))
            {
                return null;
            }
            return FO.mi();
        }

        public int[] A(Wa source, aIP element, int index)
        {
            return (int[])base.A(source, element, index);
        }

        public override object GetObjectValue => parsedValues;

        /// <summary>
        /// Digits only, without sign or spaces, e.g. "3,10,42"; a run beyond int range makes
        /// int.Parse throw.
        /// </summary>
        private static readonly Regex IntegerListPattern = new Regex("^\\d+(\\,\\d+)*$", RegexOptions.Compiled);

        private int[] parsedValues;
    }
}
