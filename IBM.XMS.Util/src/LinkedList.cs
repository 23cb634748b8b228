using System;
using System.Collections;

namespace IBM.XMS.Util
{
    /// <summary>
    /// A list that is used as a double-ended queue: elements are added and removed at either end
    /// and can also be read by index or removed by value.
    /// </summary>
    public class LinkedList : ArrayList
    {
        public void AddFirst(Object o)
        {
            Insert(0, o);
        }

        public void AddLast(Object o)
        {
            Add(o);
        }

        /// <summary>
        /// Removes and returns the first element.
        /// </summary>
        public Object RemoveFirst()
        {
            Object o = this[0];
            RemoveAt(0);
            return o;
        }

        /// <summary>
        /// Removes and returns the last element.
        /// </summary>
        public Object RemoveLast()
        {
            Object o = this[Count - 1];
            RemoveAt(Count - 1);
            return o;
        }
    }
}
