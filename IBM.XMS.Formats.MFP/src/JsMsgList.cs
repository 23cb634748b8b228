using System;
using System.Collections;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
    /** 
    * May be used to back a List based on an underlying IList
    * operations which attempt to modify this list will cause the backing IList
    * to be copied and modifications will be made to the copy. This class
    * has knowledge of whether such a copy has taken place, and whether the list
    * has been changed since construction.
    */
    class JsMsgList : AbstractList
    {
        /// <summary>
        /// The underlying IList containing the array data
        /// </summary>
        private IList backingList_;

        /// <summary>
        /// The underlying IList which must be copied before any changes are made.
        /// For example, when a JmsDataElement is deserialized from a stream, we know
        /// it's contents have not changed so there is no need to copy its underlying 
        /// data structures.
        /// </summary>
        private bool changed_;

        /// <summary>
        /// Create a List representation for an underlying IList. 
        /// The original list is only copied when this list is first modified.
        /// Without an original list, this object starts its life in a changed
        /// state with a new empty list.
        /// </summary>
        /// <param name="originalList">Original IList to be copied</param>
        internal JsMsgList(IList originalList)
        {
            // A null original means there is nothing to share, so a fresh list is used and the
            // object counts as already changed, making CopyList a no-op.
            if (originalList != null)
            {
                backingList_ = originalList;
                changed_ = false;
            }
            else
            {
                backingList_ = new ArrayList();
                changed_ = true;
            }
        }


        /// <summary>
        /// Return the underlying list. May be used to detect changes to the list
        /// from inspecting references made earlier.
        /// </summary>
        public ICollection List
        {
            get { return backingList_; }
        }

        /// <summary>
        /// Determine whether this list has been changed
        /// </summary>
        public bool IsChanged
        {
            get { return changed_; }
        }

        /// <summary>
        /// Ensure the list has been copied, and return the effective backing list.
        /// </summary>
        private IList CopyList()
        {
            // Once changed_ is true the backing list is already private, so later edits go
            // straight to it without another copy.
            if (!changed_)
            {
                // The shared list is never written; the first mutation switches to a private copy
                // so the caller's list stays as it was.
                backingList_ = new ArrayList(backingList_);
                changed_ = true;
            }

            return backingList_;
        }


        protected override Object GetListValue(int index)
        {
            // Reads never copy and go to whichever list is current, shared or private.
            return backingList_[index];
        }

        protected override void SetListValue(int index, Object value)
        {
	        CopyList()[index] = value;
        }

        protected override int AddValueToList(Object value)
        {
	        CopyList().Add(value);
	        // CopyList may replace backingList_, so the count is read after the call; the new item
	        // is always last, e.g. 3 items before Add gives index 3.
	        return backingList_.Count - 1;
        }

        protected override void RemoveValueFromList(int index)
        {
	        CopyList().RemoveAt(index);
        }

        protected override void RemoveValueFromList(Object value)
        {
            CopyList().Remove(value);
        }

        protected override void ClearList()
        {
	        CopyList().Clear();
        }

        public override int Count
        {
            get
            {
                return backingList_.Count;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public override bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        public override void Insert(int index, Object value)
        {
	        CopyList().Insert(index, value);
	        // Insert is the only mutator here that calls ListChanged itself.
	        ListChanged();
        }
    }
}
