using System;
using System.Collections;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Abstract implementation of IList.
    /// </summary>
    /// <remarks>
    /// Derived classes implement the storage primitives of the list.
    /// This abstract class implements the IList members on top of them and
    /// tracks changes, so that an enumeration fails once the list has been
    /// modified.
    /// </remarks>
    public abstract class AbstractList : IList
    {
        /// <summary>
        /// Derived classes must implement a method to return the value in the
        /// list at the specified index.
        /// </summary>
        /// <param name="index">The index of the value to return.</param>
        /// <returns>The value at the given index.</returns>
        protected abstract object GetListValue (int index);

        /// <summary>
        /// Derived classes must implement a method to set the value in the
        /// list at the specified index.
        /// </summary>
        /// <param name="index">The index of the value to set.</param>
        /// <param name="value">The new value for the index.</param>
        protected abstract void SetListValue (int index, object value);

        /// <summary>
        /// Derived classes must implement a method to add a 
        /// value to the end of the list.
        /// </summary>
        /// <param name="value">The value to add to the list.</param>
        /// <returns>
        /// The index at which the value was added to the list.
        /// </returns>
        protected abstract int AddValueToList (object value);

        /// <summary>
        /// Derived classes must implement a method to remove the value at the
        /// given index from the list.
        /// </summary>
        /// <param name="index">
        /// The index at which to remove the value from the list.
        /// </param>
        protected abstract void RemoveValueFromList (int index);

        /// <summary>
        /// Derived classes must implement a method to remove the given value
        /// from the list.
        /// </summary>
        /// <param name="value">The value to remove from the list.</param>
        protected abstract void RemoveValueFromList (object value);

        /// <summary>
        /// Derived classes must implement a method to clear all items from
        /// the list.
        /// </summary>
        protected abstract void ClearList ();

        /// <summary>
        /// Derived classes must implement a property to return the number of
        /// items in the list.
        /// </summary>
        /// <value>The number of items in the list.</value>
        public abstract int Count { get; }

        /// <summary>
        /// Derived classes must implement a query as to whether the value
        /// is read only.
        /// </summary>
        /// <value>The read only status of the list.</value>
        public abstract bool IsReadOnly { get; }

        /// <summary>
        /// Derived classes must implement a query as to whether the list
        /// size is fixed.
        /// </summary>
        /// <value>The fixed size status of the list.</value>
        public abstract bool IsFixedSize { get; }




        /// <summary>
        /// Notify the enumerators that a change to the list has occurred.
        /// </summary>
        protected void ListChanged ( )
        {
            // Every mutating member has to call this. Enumerators capture the count when they are
            // created and throw InvalidOperationException once it changes.
            changeCount_ ++;            
        }

        #region IList Members
        // Object getter/setter
        /// <summary>
        /// Get or sets a value at a particular index in a list.
        /// </summary>
        /// <param name="index">The index in the queue of the value
        /// to get/set.</param>
        /// <returns>The value found at the specified location</returns>
        /// <remarks>
        ///  Notifies enumerators of changes.
        /// </remarks>
        public virtual object this [int index]
        {
            get
            {
                return GetListValue (index);
            }
            set
            {
                // The setter does no read-only check; any such check has to happen in
                // SetListValue.
                SetListValue (index, value);
                ListChanged ();
            }
        }

        /// <summary>
        /// Removes an item from the list by index.
        /// </summary>
        /// <param name="index">The index of the value to remove.</param>
        public void RemoveAt ( int index )
        {
            if ( IsReadOnly == true )
            {
                throw new NotSupportedException ("List is readonly.");
            }
           
            RemoveValueFromList (index);
            ListChanged ();
        }

        /// <summary>
        /// Inserts a value into the list at the given index.
        /// </summary>
        /// <param name="index">The index at which to insert.</param>
        /// <param name="value">The value to insert.</param>
        public virtual void Insert ( int index, object value )
        {
            // Inserting at index == Count is allowed and appends. A negative index is not checked
            // here, so it reaches the indexer.
            if ( index > Count )
            {
                throw new ArgumentOutOfRangeException ("index");              
            }
            if ( IsReadOnly )
            {
                throw new NotSupportedException ("List is readonly.");
            }

            // Insert works only through Add and the indexer. The last element is appended, the
            // elements from index up to Count-3 are shifted up by one, and the new value is
            // written at index.
            if ( Count > 0 )
            {
                // Move the end of the queue and the value to the back, fill
                // the middle with the value. The resulting Queue will have a
                // duplicate value at the end due to the copying of the end to
                // back. Nothing is lost due to the add of the value to the
                // end back.
                Add (this[Count - 1]);
                // Example: with [a,b,c] and an insert at 1, Add gives [a,b,c,c]; i_to=2 and
                // i_from=1 copy b into slot 2, giving [a,b,b,c], and the value goes in slot 1.
                int i_to   = Count-2;
                int i_from = i_to - 1;
                while ( i_from >= index )
                {
                    this [i_to--] = this [i_from--];
                }
                this[index] = value;
            }
            else
            {
                // The queue is empty, just add it.
                Add (value);
            }
            // Add and the indexer setter have already bumped the change count; this extra bump
            // only makes the change more visible and has no further effect.
            ListChanged ();            
        }

        /// <summary>
        /// Removes an item from a list if it exists in the list.
        /// </summary>
        /// <param name="value">The value to remove.</param>
        public void Remove ( object value )
        {
            if ( IsReadOnly == true )
            {
                throw new NotSupportedException ("List is readonly.");
            }
            
            RemoveValueFromList (value);
            ListChanged ();
        }

        /// <summary>
        /// Checks to see if the value exists in the queue.
        /// </summary>
        /// <param name="value">The value to check</param>
        /// <returns>
        /// True if the value exists in the queue, false otherwise.
        /// </returns>
        public virtual bool Contains ( object value )
        {
            // Comparison uses object.Equals, so equal boxed values and equal strings are found.
            Enumerator listEnumerator = new Enumerator (this, changeCount_);

            while ( listEnumerator.MoveNext () )
            {
                if ( object.Equals (listEnumerator.Current, value) )
                {
                    return true;
                }                
            }
            return false;
        }

        /// <summary>
        /// Clears the queue.
        /// </summary>
        public void Clear ()
        {
            if ( IsReadOnly == true )
            {
                throw new NotSupportedException ("List is readonly.");
            }

            ClearList ();

            ListChanged ();
        }

        /// <summary>
        /// Returns the queue index of an item in this queue.
        /// </summary>
        /// <param name="value">
        /// The value to find in the queue
        /// </param>
        /// <returns>
        /// The position of the value in the queue.
        /// </returns>
        public virtual int IndexOf ( object value )
        {
            // As in Contains, the match uses Equals, and -1 is returned when nothing matches.
            Enumerator listEnumerator = new Enumerator (this, changeCount_);

            while ( listEnumerator.MoveNext () )
            {
                if ( object.Equals (listEnumerator.Current, value) )
                {
                    return listEnumerator.CurrentIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Adds an item to the queue. It is added at the appropriate
        /// place in the priority based queue.
        /// </summary>
        /// <param name="value">The value to add.</param>
        /// <returns>
        /// The index at which it was added.
        /// </returns>
        public int Add ( object value )
        {
            // Implementor must perform all exception checks                       
            if ( IsReadOnly == true )
            {
                throw new NotSupportedException ("List is readonly.");
            }

            // The index comes from the derived class, which decides where the value is placed; it
            // need not be Count-1.
            int return_position = AddValueToList (value);
            
            ListChanged ();

            // Return the index at which the value was added.
            return return_position;
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Indicates if the queue is only accessable in a thread-safe
        /// fashion.
        /// </summary>
        /// <value>
        /// True if the queue can be accessed in a thread-safe fashion,
        /// false otherwise.
        /// </value>
        public virtual bool IsSynchronized
        {
            get
            {
                return false;
            }
        }            
 

        /// <summary>
        /// Copies the items of the list into an array, starting at the
        /// given index of the array.
        /// </summary>
        /// <param name="array">The array to copy into.</param>
        /// <param name="index">The index in the array to start at.</param>
        public virtual void CopyTo ( Array array, int index )
        {
            if ( array == null )
            {
                throw new ArgumentNullException ("array");
            }

            if ( index < 0 )
            {
                throw new ArgumentOutOfRangeException ("index");
            }
             
            // An index equal to array.Length is rejected even when the list is empty.
            if ( array.Rank != 1 || index >= array.Length )
            {
                throw new ArgumentException ();
            }
            // there must be enough room between index and the end
            if ( Count > array.Length - index )
            {
                throw new ArgumentException ();
            }
 
            Enumerator enumerator = new Enumerator ( this, changeCount_ );

            while ( enumerator.MoveNext () )
            {
                array.SetValue (enumerator.Current, index ++);
            }
        }
 
       
        /// <summary>
        /// Indicates the object to use for locking to synchronize this
        /// instance in a thread-safe manner.
        /// </summary>
        /// <value>Object to use for synchronizing.</value>
        public virtual object SyncRoot
        {
            get
            {
                return this;
            }
        }
        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator to use to step through the queue.
        /// </summary>
        /// <returns>Enumerator to iterate over the queue.</returns>
        public IEnumerator GetEnumerator ()
        {
            // The enumerator takes a snapshot of the change count, so any mutation after this call
            // makes its MoveNext throw.
            return new Enumerator (this, changeCount_);
        }

        #endregion

        #region Private/Protected

        /// <summary>
        /// Index -1 means "before the first element" and -2 means "finished"; Current and
        /// CurrentIndex throw in both states.
        /// </summary>
        private class Enumerator : IEnumerator
        {
            private const int BEFORE_ENUMERATION = -1;
            private const int AFTER_ENUMERATION =  -2;
            //
            // ctor
            //
            internal Enumerator ( AbstractList list, int changeCount ) 
            {
                list_ = list;
                changeCount_ = changeCount;
            }

            #region IEnumerator Members

            public void Reset ()
            {
                currIndex_ = BEFORE_ENUMERATION;
                current_ = null;

                // Reset rewinds the position first and throws afterwards, so a stale enumerator
                // ends up rewound but still unusable.
                if ( changeCount_ != list_.changeCount_ )
                {                   
                    throw new InvalidOperationException ();
                }
            }

            public object Current
            {
                get 
                {
                    if ( currIndex_ < 0 )
                    {
                        throw new InvalidOperationException ();
                    }
                    return current_;
                }
            }

            public bool MoveNext ( )
            {
                if ( changeCount_ != list_.changeCount_ )
                {
                    throw new InvalidOperationException ();
                }
                
                // Calling MoveNext again after it has returned false throws instead of returning
                // false a second time.
                if ( currIndex_ <= AFTER_ENUMERATION )
                {
                    throw new InvalidOperationException ();                    
                }

                // Count is read on each step, but because of the change-count check above the list
                // cannot shrink during enumeration.
                if ( ++currIndex_ < list_.Count )
                {
                    current_ = list_[currIndex_];
                    return true;
                }
                else
                {
                    current_ = null;
                    currIndex_ = AFTER_ENUMERATION;
                    return false;
                }
            }

            #endregion

 
            internal int CurrentIndex
            {
                get 
                {
                    if ( currIndex_ < 0 )
                    {
                        throw new InvalidOperationException ();
                    }
                    return currIndex_; 
                }
            }
 
            #region private

            private AbstractList   list_ = null;
            private int changeCount_;
            private object current_ = null;
            private int currIndex_ = BEFORE_ENUMERATION;

            #endregion
        }

        #endregion

        /// <summary>
        /// Starts at 0 and wraps on overflow in the default unchecked context; it is compared only
        /// for equality, so a wrap does not matter.
        /// </summary>
        private int changeCount_;
    }
}
