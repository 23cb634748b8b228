using System;
using System.Text;
using System.Collections;

using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP
{
    /// <summary>
    /// A Set implementation used to speed up the process of checking whether or
    /// not an Object is a valid schemaId for JsMessageImpl. The
    /// default java.util.HashSet has been shown to be less than ideal due to
    /// garbage being created and the amount of work it has to do to find entries
    /// in it.
    /// 
    /// This implementation provides a fixed size closed hashtable. The hashtable
    /// currently can expand if more than three collisions occur for a given
    /// Object. Note that 3 has been refered to as the MAX_ENTRY_DEPTH in this
    /// file. This can be changed if there are proven performance advantages to 
    /// doing so.
    /// 
    /// This implementation is only suitable for holding Integers. In particular
    /// the hashing algorithm used would break down if used with Objects which
    /// don't grow with increasing amounts of sequential diginty (i.e. Integers,
    /// Strings, Longs etc...) This is because of how the shifting is done in
    /// HashToTable.
    /// </summary>
    sealed class SchemaSet : ISet
    {
        /// <summary>
        /// Deafult size would equate to a traditional base 2 number (1024-ish).
        /// </summary>
        private const int DEFAULT_TABLE_SIZE = 28;

        /// <summary>
        /// How many collisions are to be tolerated before a resize is 
        /// performed.
        /// </summary>
        private const int MAX_ENTRY_DEPTH = 3;

        /// <summary>
        /// The table of contents for the hashtable
        /// </summary>
        private Entry[] table;

        // -------------------------------------------------------------------------
        // Class level debug support

        /// <summary>
        /// Class level TraceComponent
        /// </summary>
        private static readonly TraceComponent tc;

        /// <summary>
        /// Provides simple class level initialisation.
        /// </summary>
        static SchemaSet()
        {
            tc = Tr.Register(typeof(SchemaSet),
                             "XmsFormats",
                             "IBM.XMS.NLS.CWSIFMessages");
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "@(#) 1.3.1.1 clients/dotnetclient/src/code/Formats/Mfp/Impl/SchemaSet.cs, netClient, nn200, nn200-L140304 09/08/14 15:08:35");
            }
        }

        /// <summary>
        /// Constructs a SchemaSet object with the default internal representation
        /// size. This value can be changed by changing the DEFAULT_TABLE_SIZE
        /// static value
        /// </summary>
        public SchemaSet()
            : this(DEFAULT_TABLE_SIZE)
        {
        }

        /// <summary>
        /// SchemaSet constructor with a specific size for the internal
        /// representation.
        /// </summary>
        /// <param name="size">internal table size to use</param>
        public SchemaSet(int size)
        {
            // The size must be at least 1; a zero-length table would make HashToTable divide by
            // zero.
            table = new Entry[size];
        }

        /// <summary>
        /// The number of Objects in the SchemaSet is calculated by traversing all 
        /// buckets and all lists within the buckets to count up entries.
        /// </summary>
        public int Count
        {
            get
            {
                Entry[] table = this.table;
                long count = 0;

                for (int i = 0; i < table.Length; i++)
                {
                    for (Entry entry = table[i]; entry != null; entry = entry.next)
                    {
                        count++;
                    }
                }

                // The count is kept as a long and capped at int.MaxValue.
                return (count > int.MaxValue) ? int.MaxValue : (int)count;
            }
        }


        /// <summary>
        /// Determines whether or not the SchemaSet contains a given Object.
        /// </summary>
        /// <param name="o">Object to be checked for</param>
        /// <returns>true if the Object passed exists in the SchemaSet, false if not</returns>
        public bool Contains(Object o)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Contains", new Object[] { o });

            bool ret = false;
            // Only a boxed long unboxes here; a boxed int or any other type throws
            // InvalidCastException, and null throws NullReferenceException.
            long id = (long)o;

            Entry[] table = this.table;
            int hashItem = HashToTable(id, table);

            if (table[hashItem] != null)
            {
                Entry currentItem = table[hashItem];

                // Entry.Contains returns 0 only on a match; any positive value is the depth at
                // which the search failed.
                if (currentItem.Contains(id, 0) == 0)
                {
                    // The Object o is on the list for its bucket
                    ret = true;
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Contains", new Object[] { ret });
            return ret;
        }


        /// <summary>
        /// An add method. If an Object passed to the method is already present in 
        /// the SchemaSet then it will return false and not add the object to the 
        /// SchemaSet.
        /// 
        /// If the Object passed to the method is not already present, it will be 
        /// inserted in a linearly linked list at the bucket it hashes to in the 
        /// table.
        /// </summary>
        /// <param name="o">The object to be added</param>
        /// <returns>true if the objecet was added successfully, false if not</returns>
        public bool Add(Object o)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Add", new Object[] { o });
            bool ret = false;
            long id = (long)o;

            // This reads the table field directly, and Resize below replaces that field.
            int hashItem = HashToTable(id, table);
            if (table[hashItem] == null)
            {
                table[hashItem] = new Entry(id);
                ret = true;
            }
            else
            {
                Entry currentItem = table[hashItem];
                int depth = currentItem.Contains(id, 0);

                // A depth of 0 means the id is already present, so the method returns false and
                // adds nothing.
                if (depth > 0)
                {
                    // With MAX_ENTRY_DEPTH 3, a bucket with 1 or 2 entries gets one more; a bucket
                    // of 3 or more triggers a resize first.
                    if (depth < MAX_ENTRY_DEPTH)
                    {
                        // The Entry doesn't exist in the SchemaSet so insert
                        // it at the head of the current list for it's hash. So
                        // need to do anything complex to work out where the
                        // entry fits.
                        Entry newEntry = new Entry(id, currentItem);
                        table[hashItem] = newEntry;
                    }
                    else
                    {
                        // If the depth is >= MAX_ENTRY_DEPTH then we resize the 
                        // table
                        // The following code could be replaced by:
                        // Resize() and Add(Object)
                        // However the code has been inlined to avoid excessive
                        // method calls and a HashToTable call that would
                        // inevitable occur.

                        Resize();

                        // Now that we've resized, the hash entry (which is data 
                        // in o) will have changed so we need to get a new value 
                        // for hashItem

                        hashItem = HashToTable(id, table);
                        // After a resize the new bucket may hold no entries or more than three;
                        // the id is added to its head without checking depth again.
                        currentItem = table[hashItem];

                        // The Entry doesn't exist in the set so insert it at 
                        // the head of the current list for it's hash. So need 
                        // to do anything complex to work out where the entry 
                        // fits.
                        Entry newEntry = new Entry(id, currentItem);
                        table[hashItem] = newEntry;
                    }

                    ret = true;
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Add", new Object[] { ret });
            return ret;
        }


        // Simple interface methods. @deprecated call directly on underlying implementation
        public bool IsEmpty
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public IEnumerator GetEnumerator
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public Object[] ToArray()
        {
            throw new NotSupportedException();
        }

        public Object[] ToArray(Object[] a)
        {
            throw new NotSupportedException();
        }

        public void Remove(Object o)
        {
            throw new NotSupportedException();
        }

        public bool ContainsAll(ICollection c)
        {
            throw new NotSupportedException();
        }

        public bool AddAll(ICollection c)
        {
            throw new NotSupportedException();
        }

        public bool RetainAll(ICollection c)
        {
            throw new NotSupportedException();
        }

        public bool RemoveAll(ICollection c)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        // -------------------------------------------------------------------------
        // Private methods

        /// <summary>
        /// This method takes an id and maps it to a location in the table.
        /// The sign bit of the low 32 bits of the id is cleared and the result
        /// is reduced modulo the table length.
        /// </summary>
        /// <param name="id">ID to have hashing performed on</param>
        /// <param name="table">table used for hashing</param>
        /// <returns>hashed value of o in the table</returns>
        private int HashToTable(long id, Entry[] table)
        {
            // The cast keeps only the low 32 bits, and the mask clears the sign bit so the
            // remainder cannot be negative.
            int hash = (int)id & 0x7FFFFFFF;

            // Example: id 57 with 28 buckets goes to bucket 1, since 57 % 28 = 1.
            return hash % table.Length;
        }


        /// <summary>
        /// Resizes the backing table of the SchemaSet.
        /// </summary>
        private void Resize()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Resize", new Object[] { table.Length });
            }

            // The table grows by half, e.g. 28 to 42 to 63; when the length is 1, 1 / 2 is 0, so
            // the size stays the same.
            Entry[] newTable = new Entry[table.Length + table.Length / 2];

            for (int i = 0; i < table.Length; i++)
            {
                for (Entry entry = table[i]; entry != null; entry = entry.next)
                {
                    int hashItem = HashToTable(entry.schemaId, newTable);
                    // Each entry is rebuilt at the head of its new bucket, so order within a
                    // bucket is not kept.
                    Entry newEntry = new Entry(entry.schemaId, newTable[hashItem]);
                    newTable[hashItem] = newEntry;
                }
            }

            table = newTable;

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Resize", new Object[] { table.Length });
            }
        }


        // xxxxxx DEBUG METHODS xxxxxxxxxxxxxxxxxxxxxxxxx
        //
        /// <summary>
        /// This method is provided to allow an easy way to view the
        /// internal state of the SchemaSet class at runtime.
        ///
        /// The result lists the hashtable buckets, along
        /// with the contents in each bucket.
        /// </summary>
        /// <returns>A String representation of the SchemaSet object's internal state.</returns>
        public override string ToString()
        {
            Entry[] table = this.table;

            StringBuilder sb = new StringBuilder();
            sb.Append("SchemaSet ");
            sb.Append(GetHashCode());
            sb.Append(" {\n");
            for (int i = 0; i < table.Length; i++)
            {
                sb.Append("  [");
                sb.Append(i);
                sb.Append("] ");
                Entry entry = table[i];
                sb.Append(entry);
                // The last item printed for each bucket is the null that ends the chain.
                while (entry != null)
                {
                    entry = entry.next;
                    sb.Append(" ");
                    sb.Append(entry);
                }
                sb.Append("\n");
            }
            sb.Append(" }\n");

            return sb.ToString();
        }

        /// <summary>
        /// The explicit ISet members return false or do nothing and never reach the table; only the
        /// public Contains and Add use it.
        /// </summary>
        bool ISet.Equals(Object o)
        {
            return false;
        }

        bool ISet.IsEmpty()
        {
            return false;
        }

        bool ISet.Contains(Object O)
        {
            return false;
        }

        void ISet.Remove(Object O)
        {
        }

        bool ISet.AddAll(System.Collections.ICollection collection)
        {
            return false;
        }

        bool ISet.Add(Object O)
        {
            return false;
        }

        #region ICollection Members

        public bool IsSynchronized
        {
            get 
            {
                return false;
            }
        }

        public void CopyTo(Array array, int index)
        {
        }

        public object SyncRoot
        {
            get 
            {
                return null;
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return null;
        }

        #endregion

        /// <summary>
        /// An internal class used to represent the linked lists within the hash 
        /// table buckets.
        /// 
        /// When instances of Entry are referred to in comments, they will
        /// be simply referred to as 'entries'.
        /// </summary>
        internal sealed class Entry
        {
            /// <summary>
            /// Holds the id stored at this entry
            /// </summary>
            internal long schemaId;

            /// <summary>
            /// The link to the next entry
            /// </summary>
            internal Entry next;

            /// <summary>
            /// Constructs an Entry object defaulting the 'next'
            /// relationship to null
            /// </summary>
            /// <param name="id">id to contain in the Entry</param>
            internal Entry(long id)
            {
                this.schemaId = id;
            }

            /// <summary>
            /// Constructs an Entry object, defaulting the 'next'
            /// relationship to nextEntry
            /// </summary>
            /// <param name="id">id to contain in the Entry</param>
            /// <param name="nextEntry">the entry that should be next in the list</param>
            internal Entry(long id, Entry nextEntry)
                : this(id)
            {
                this.next = nextEntry;
            }

            /// <summary>
            /// Determines whether or not a given id already
            /// exists in the linked list of entries.
            /// 
            /// Checks this entry first, then iterates through
            /// the whole list of entries until the id is found.
            /// 
            /// Returning 0 indicates that the id was found; any other
            /// value is the depth at which the search ended without
            /// finding it.
            /// </summary>
            /// <param name="id">id which is to be searched for</param>
            /// <param name="depth">The depth the search has reached thus far</param>
            /// <returns>int how deep we are in the list (0 indicates Entry present)</returns>
            internal int Contains(long id, int depth)
            {
                // Depth counts the entries visited, so a miss on a chain of 3 returns 3.
                depth++;

                if (schemaId.Equals(id))
                {
                    // id was at this entry
                    return 0;
                }
                else if (next != null)
                {
                    // it was not at this entry, but the next entry is not null
                    // so perform a recursive call, incrementing the depth by one
                    // as we move down the list.
                    return next.Contains(id, depth);
                }
                else
                {
                    // We've reached the end of the list, and didn't find the 
                    // id. Return the depth to indicateia failure at a given
                    // depth.
                    return depth;
                }
            }

            /// <summary>
            /// Produces a string representation of the entry
            /// </summary>
            /// <returns>String represenation of an Entry</returns>		
            public override string ToString()
            {
                return schemaId.ToString();
            }
        }
    }
}
