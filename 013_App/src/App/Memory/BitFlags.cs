/*
 * Stores a set of boolean flags, keeping up to 32 of them in a BitVector32 and switching to a
 * BitArray when a larger size is requested. GetBit and SetBit choose the store by whether the
 * array exists.
 */
using System;
using System.Reflection;

namespace App.Memory
{
    [DefaultMember("Item")]
    internal struct BitFlags
    {
        private System.Collections.Specialized.BitVector32 vector;
        private System.Collections.BitArray bits;
        public static readonly BitFlags AllSet;
        /// <summary>
        /// Sizes up to 32 leave bits null, so the flags live in the vector; a size of 40, for
        /// instance, allocates a 40-bit array instead.
        /// </summary>
        public BitFlags(int size)
        {
            this.vector = default(System.Collections.Specialized.BitVector32);
            this.bits = null;
            if (size > 32)
            {
                this.bits = new System.Collections.BitArray(size);
            }
        }

        public bool GetBit(int index)
        {
            if (this.bits != null)
            {
                return this.bits[index];
            }
            // In vector mode the index becomes a one-bit mask, so index 3 reads mask 8.
            return this.vector[1 << index];
        }

        public void SetBit(int index, bool value)
        {
            if (this.bits != null)
            {
                this.bits[index] = value;
                return;
            }
            this.vector[1 << index] = value;
        }

        /// <summary>
        /// AllSet has every vector bit on (-1) and no array, so it reads as all-true only through
        /// the vector path, that is, for indices below 32.
        /// </summary>
        static BitFlags()
        {
            BitFlags.AllSet = new BitFlags
            {
                vector = new System.Collections.Specialized.BitVector32(-1),
                bits = null
            };
        }
    }
}
