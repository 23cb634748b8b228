/*
 * Implements ISet over a private Hashtable whose keys are the elements, each stored as its own
 * value. Every member delegates to that table, so null elements are rejected by Hashtable with
 * ArgumentNullException, and equality and hashing are computed from the keys alone.
 */
using System;
using System.Collections;

namespace IBM.XMS.Util
{
    /// <summary>
    /// A set of objects kept as the keys of a Hashtable, so membership follows Equals and
    /// GetHashCode of the elements.
    /// </summary>
    public class HashSet : ISet
    {
        private readonly Hashtable map_;

        public HashSet()
        {
            map_ = new Hashtable();
        }

        public HashSet(int capacity)
        {
            map_ = new Hashtable(capacity);
        }

        public HashSet(ICollection collection)
        {
            map_ = new Hashtable(collection.Count);
            AddAll(collection);
        }

        public Boolean Add(Object o)
        {
            // Hashtable.Add throws on a duplicate key, so this check turns a repeat into a false
            // return instead.
            if (map_.ContainsKey(o))
            {
                return false;
            }
            map_.Add(o, o);
            return true;
        }

        public void Remove(Object o)
        {
            map_.Remove(o);
        }

        public void Clear()
        {
            map_.Clear();
        }

        public Boolean AddAll(ICollection collection)
        {
            bool added = false;
            foreach (Object o in collection)
            {
                // The non-short-circuit |= still adds every element; the result is true if any was
                // new, e.g. {a} with [a, b] gives false | true = true.
                added |= Add(o);
            }
            return added;
        }

        public Boolean Contains(Object o)
        {
            return map_.ContainsKey(o);
        }

        public Boolean IsEmpty()
        {
            return map_.Count == 0;
        }

        /// <summary>
        /// Two sets are equal when they hold the same elements.
        /// </summary>
        public override Boolean Equals(Object o)
        {
            ISet other = o as ISet;
            // Equal counts plus every key found in the other set means the same members; the other
            // set's Contains decides each match.
            if (other == null || other.Count != Count)
            {
                return false;
            }
            foreach (Object element in map_.Keys)
            {
                if (!other.Contains(element))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = 0;
            foreach (Object element in map_.Keys)
            {
                // A plain sum ignores order, so equal sets get equal hashes.
                hash += element.GetHashCode();
            }
            return hash;
        }

        public int Count
        {
            get { return map_.Count; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public Object SyncRoot
        {
            get { return map_.SyncRoot; }
        }

        public void CopyTo(Array array, int index)
        {
            map_.Keys.CopyTo(array, index);
        }

        public IEnumerator GetEnumerator()
        {
            // Enumeration order is the Hashtable's, not insertion order.
            return map_.Keys.GetEnumerator();
        }
    }
}
