/*
 * Wraps a fixed array of objects so that two instances are equal when they have the same length
 * and pairwise-equal items, which lets them serve as dictionary keys.
 */
using System;
using System.Xml.Serialization;

// NOTE: Not to be confused with System.Tuple, this is our quasy-domain-specific array-with-equality-checking.

namespace ElleTro.Library
{
    public class Tuple
    {
        private object[] items;

        public Tuple(params object[] items)
        {
            this.items = items;
        }

        public object this[int index]
        {
            get { return this.items[index]; }
        }

        public override bool Equals(object obj)
        {
            Tuple other = obj as Tuple;
            if (other == null) return false;
            if (other.items.Length != this.items.Length) return false;
            for (int ii = 0; ii < this.items.Length; ii++)
            {
                // Items must be non-null, since each item's own Equals is called.
                if (!this.items[ii].Equals(other.items[ii])) return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hashCode = 0;
            for (int ii = 0; ii < this.items.Length; ii++)
            {
                // XOR ignores order, so (1, 2) and (2, 1) hash alike yet are unequal.
                hashCode ^= this.items[ii].GetHashCode();
            }
            return hashCode;
        }
    }
}
