/*
 * Keeps up to a fixed number of objects on a stack: Add pushes onto the top and Remove takes back
 * the most recently added one, with both guarded by a lock on the pool itself. Objects that
 * implement IPooledObject are told when they are offered to the pool and when they are taken out.
 */
using System;

namespace IBM.XMS.Util
{
    public class ObjectPool : IPool
    {
        private readonly string name_;
        private int index_;
        private int max_;
        private Object[] pool_;
        private Type objType_;


        public ObjectPool(string name, int maxObjects)
        {
            // The backing array is sized from this value, so a zero or negative capacity is
            // rejected.
            if (maxObjects <= 0)
                throw new ArgumentOutOfRangeException("maxObjects");

            pool_ = new Object[maxObjects];
            max_ = maxObjects;
            name_ = name;
        }

        public ObjectPool(string name, int maxObjects, Type objectType)
            : this(name, maxObjects)
        {
            objType_ = objectType;
        }

        public bool Add(Object obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            // When a type was given, only instances of it or of derived types are accepted.
            if (objType_ != null && !objType_.IsInstanceOfType(obj))
                throw new ArgumentException();
            IPooledObject pooledObj = obj as IPooledObject;
            // This notification runs before the capacity check, so it happens even when Add then
            // returns false.
            if (pooledObj != null)
                pooledObj.AttemptToPoolNotication();

            lock (this)
            {
                // index_ is both the number of stored objects and the next free slot.
                if (index_ < max_)
                {
                    pool_[index_++] = obj;

                    return true;
                }
            }
            return false;
        }

        public Object Remove()
        {
            Object o = null;
            lock (this)
            {
                if (index_ > 0)
                    o = pool_[--index_];
            }

            if (o != null)
            {
                IPooledObject pooledObj = o as IPooledObject;
                if (pooledObj != null)
                    pooledObj.RemovedFromPoolNotification();
            }
            return o;
        }

        public string Name { get { return name_; }}

        public int Count { get { return index_; } }

        public int MaxObjects { get { return max_; } }
    }
}
