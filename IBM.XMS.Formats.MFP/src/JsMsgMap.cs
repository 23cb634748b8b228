using System;
using System.Collections;

namespace IBM.XMS.Formats.MFP
{
    /// <summary>
    /// May be used to back a Map based on two underlying ILists (keys, values).
    /// Operations which attempt to modify this map will cause the backing list
    /// to be copied and modifications will be made to the copy. This clas
    /// has knowledge of whether such a copy has taken place, and whether the map
    /// has been changed since construction.
    /// </summary>
    class JsMsgMap : IDictionary
    {
        /// <summary>
        ///The list of keys in the IMap is backed by this IList 
        ///of keys to ensure that iteration order is deterministic
        ///</summary>
        private IList keys_;

        /// <summary>
        ///Similarly, the IArray side of the map is backed by
        ///an IList of values, however wrapped in a IArray.
        ///</summary>
        private IList values_;

        /// <summary>
        /// This value will become true when a copy of the IList passed
        /// in the constructor is taken.
        /// </summary>
        private bool copied_;

        private Hashtable mappings_ = null;


        internal JsMsgMap(IList keys, IList values)
        {
            keys_ = keys;
            values_ = values;
            mappings_ = null;
            copied_ = false;
        }


        /// <summary>
        /// Determine whether this map has been changed
        /// </summary>
        internal bool IsChanged
        {
            get
            {
                return copied_;
            }
        }

        /// <summary>
        /// Ensures that the data has been copied from the original IList in the
        /// event that any updates are about to be performed on this map.
        /// </summary>
        private void EnsureUpdate()
        {
            if (!copied_)
            {
                // A null key or value list becomes an empty list, so the methods that add or clear
                // need no null checks after this.
                keys_ = (keys_ == null) ? new ArrayList() : new ArrayList(keys_);
                values_ = (values_ == null) ? new ArrayList() : new ArrayList(values_);
                copied_ = true;
            }
        }

        /// <summary>
        /// Retrieves the index of a key in the backing list for that key.
        /// If the hash has not yet been created, a search of the backing list
        /// is performed.
        /// </summary>
        /// <param name="key">key to retrieve the index of</param>
        private int FindKey(Object key)
        {
            if (keys_ != null)
            {
                if (mappings_ == null)
                {
                    // The first lookup builds the whole key-to-index table in one pass, so the
                    // scan carries on after a match.
                    int result = -1;
                    // There's no Hashtable so we have to iterate the list of keys
                    mappings_ = new Hashtable();

                    // Iterate the list of keys. We have to go through the whole list
                    // to ensure the Hashtable gets built fully.

                    for (int i = 0, max = keys_.Count; i < max; i++)
                    {
                        // With duplicate keys the later index wins in the table, while result
                        // keeps the last match, so both agree.
                        mappings_[keys_[i]] = i;

                        // A null key in the list would throw here.
                        if (keys_[i].Equals(key))
                        {
                            result = i;
                        }
                    }

                    return result;
                }
                else
                {
                    // Return the index very quickly
                    Object result = mappings_[key];

                    // A Hashtable returns null for a missing key, which is taken to mean not
                    // found.
                    if (result != null)
                    {
                        return (int)result;
                    }
                }
            }

            // The key wasn't found
            return -1;
        }

        /// <summary>
        /// An internal method to add a mapping to the Hashtable of mappings.
        /// This method ensures the Hashtable isn't created if it doesn't 
        /// exist yet.
        /// </summary>
        /// <param name="key">key of the mapping</param>
        /// <param name="value">value of the mapping</param>
        private void AddMapping(Object key, Object value)
        {
            keys_.Add(key);
            values_.Add(value);

            int index = keys_.Count - 1;

            // If the index table has not been built yet, it is left unbuilt; the next FindKey
            // builds it from the lists, new key included.
            if (mappings_ != null)
            {
                mappings_[key] = index;
            }
        }

        #region IDictionary Members

        public bool IsFixedSize
        {
            get 
            {
                return false;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public object this[object key]
        {
            get 
            { 
                int index = FindKey(key);

                if (index != -1)
                {
                    return values_[index];
                }
                
                return null;
            }
            set 
            {
                // The copy must come before FindKey so that the index it returns points into the
                // lists that will be written.
                EnsureUpdate();
                int index = FindKey(key);

                if (index != -1)
                {
                    values_[index] = value;
                }
                else
                {
                    AddMapping(key, value);
                }
            }
        }

        public ICollection Keys
        {
            get 
            {
                if (keys_ == null)
                {
                    return new ArrayList();
                }
                else
                {
                    return keys_; 
                }
            }
        }

        public ICollection Values
        {
            get 
            {
                if (values_ == null)
                {
                    return new ArrayList();
                }
                else
                {
                    return values_; 
                }
            }
        }

        public void Add(object key, object value)
        {
            EnsureUpdate();
            AddMapping(key, value);
        }

        public void Clear()
        {
            EnsureUpdate();
            keys_.Clear();
            values_.Clear();
            // Dropping the index table keeps it from holding indexes that are no longer valid.
            mappings_ = null;
        }

        public bool Contains(object key)
        {
            return FindKey(key) != -1;
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            // This returns null, not an enumerator.
            return null;
        }

        public void Remove(object key)
        {
            // This copies even when the key is absent, so IsChanged becomes true after a Remove
            // that removes nothing.
            EnsureUpdate();
            int index = FindKey(key);

            if (index != -1)
            {
                keys_.RemoveAt(index);
                values_.RemoveAt(index);

                // Later entries have moved, so the index lookup is rebuilt on demand
                mappings_ = null;
            }
        }

        #endregion

        #region ICollection Members

        public bool IsSynchronized
        {
            get 
            {
                return false;
            }
        }

        public int Count
        {
            get 
            {
                if (keys_ != null)
                {
                    return keys_.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        public void CopyTo(Array array, int index)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (array.Rank > 1)
            {
                throw new ArgumentOutOfRangeException("array"); ;
            }

            int arrayLength = array.Length;

            if (index >= arrayLength)
            {
                throw new ArgumentException("index");
            }
            // A map that was never copied and has null keys copies nothing, but the index is still
            // checked against the array first.
            if (keys_ == null)
            {
                return;
            }
            int length = keys_.Count;
            // Room is checked before anything is written, e.g. length 5, index 3 and 3 keys gives
            // 2 < 3 and throws with the array left unchanged.
            if (arrayLength - index < keys_.Count)
            {
                throw new ArgumentException("array");
            }
            for (int i = 0; i < length; i++)
            {
                // Each slot gets a DictionaryEntry pairing the key and value at the same position,
                // so the two lists must stay the same length.
                DictionaryEntry entry = new DictionaryEntry(keys_[i], values_[i]);
                array.SetValue(entry, index);
                index++;
            }
        }

        public object SyncRoot
        {
            get 
            {
                return this;
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return null;
        }

        #endregion
    }
}
