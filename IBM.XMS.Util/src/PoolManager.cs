using System;
using System.Threading;
using System.Collections;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Spreads pooled objects over several pools. Each thread remembers its last pool in a thread
    /// data slot to cut contention.
    /// </summary>
    public sealed class PoolManager
    {
        private const int INVALID_POOL_INDEX = -1;

        private LocalDataStoreSlot slot_;
        private IPoolManagerPolicy policy_;
        private Type pooledType_;
        private IPool[] pools_;
        private int pooledObjectCount_;
        private int poolIdGen_ = -1;

        private Hashtable objToPoolTable;

        public PoolManager(int numberOfPools, CreatePoolHandler creator, Object createContext, Type pooledType,
            IPoolManagerPolicy policy, string name)
        {
            if (numberOfPools < 1)
                throw new ArgumentOutOfRangeException("numberOfPools");
            if (creator == null)
                throw new ArgumentNullException("creator");
            if (pooledType == null)
                throw new ArgumentNullException("pooledType");


            pools_ = new IPool[numberOfPools];
            pooledType_ = pooledType;
            policy_ = policy;
            for (int i = 0; i < numberOfPools; i++)
            {
                string poolName = null;
                if (name != null)
                    poolName = String.Format("{0}_Pool{1}", name, i); 

                pools_[i] = creator(poolName, createContext);
                if (pools_[i] == null)
                    throw new ArgumentException("creator");
            }


            slot_ = Thread.AllocateDataSlot();
        }

        // We start looking for an available pool at the "next" one to be allocated, not
        // from zero (so you don't only pick up objects from low-indexed pools).

        private int NextPoolToUse
        {
            get
            {
                // The cast to uint keeps the modulo non-negative after the counter wraps past
                // int.MaxValue.
                long t = (uint)Interlocked.Increment(ref poolIdGen_);
                return (int)(t % pools_.Length);
            }
        }
        //--------------------------------------------------------------------------

        public Object Checkout()
        {
            Object o;

            if (policy_ != null)
            {
                o = policy_.PreCheckPoolsForObject();
                if (o != null)
                    return o;
            }

            // First, look to see if we can reuse the pool that the current thread was using, which
            // avoids a lot of cache/sync thrashing.

            int curPool = GetTlsData();
            if (curPool == INVALID_POOL_INDEX)
                curPool = NextPoolToUse;

            // Now check out an object from the pool that the current thread was using, or if that's
            // unavailable go round robin between all pools until we find one with an available object
            // (or until we get back around to the pool we just tried, in which case we have to give up).

            int failCount = 0;
            // Every pool is tried at most once, starting from the thread's pool, before giving up.
            do
            {
                o = pools_[curPool].Remove();
                if (o != null)
                    break;
                curPool = (curPool + 1) % pools_.Length;
                ++failCount;
            } while (failCount < pools_.Length);

            if (o != null)
            {
                Interlocked.Decrement(ref pooledObjectCount_);
                IPoolManagerHelper poh = o as IPoolManagerHelper;
                if (poh != null)
                {
                    // The pool id is stored on the object so Checkin can return it to the same
                    // pool without a table lookup.
                    poh.PoolId = (short)curPool;
                }
                else
                {
                    lock (this)
                    {
                        if (objToPoolTable == null)
                        {
                            //poolmangers are used for a number of objects; need an efficient 
                            //solution here which doesn't affect the objects the poolmanager is also
                            //used for

                            //for SendBuffer Checkout the intent is that the buffers are used for sending
                            //data from the local end over the wire therefore to improve performance the SendBuffer 
                            //does not inherit from IPoolManagerHelper BUT in dealing with this we wish to use poolmanager
                            //mechanism wherein we needn't check for each object in a pool what PoolId it represent
                            //POOLID is used with all classes that derive from IPoolManagerHelper hence we provide an alternate
                            //mechanism for those this will be used with BIBCommonHeaders.ReceiveBuffer and the Segment classes that
                            //although should really(and are currently) use the DataStreamFactory mechanism anyway

                            objToPoolTable = new Hashtable();
                        }

                        // The object becomes a Hashtable key, so the same instance checked out
                        // twice without a Checkin makes Add throw.
                        objToPoolTable.Add(o, curPool);
                    }
                } 

                // The thread's pool preference is updated so its next request starts at this pool.
                Thread.SetData(slot_, curPool);
                if (policy_ != null)
                    policy_.PostRemoveObjectFromPool();
            }
            else
            {
                if (policy_ != null)
                    o = policy_.NoObjectsAvailable();
            }

            return o;
        }
        //--------------------------------------------------------------------------

        public bool Checkin(Object o)
        {
            if (o == null)
                throw new ArgumentNullException("o");
            // The type check happens before the policy hook, so the policy only sees objects of
            // the pooled type.
            if (!pooledType_.IsInstanceOfType(o))
                throw new ArgumentException();

            if (policy_ != null)
            {
                o = policy_.PrePoolObject(o);
                if (o == null)
                    return true; // Pretend we succeeded if the policy wanted it locked or saved etc.
            }

            IPoolManagerHelper poh = o as IPoolManagerHelper;
            int pool = INVALID_POOL_INDEX;
            if (poh != null)
            {
                pool = poh.PoolId;
            }
            else
            {
                lock (this)
                {
                    if (objToPoolTable == null)
                    {
                        //see description under Checkout method above by same name.
                        //when the objects not obtained  from checkout we create the entry overhead
                        objToPoolTable = new Hashtable();
                    }
                    Object poolId = objToPoolTable[o];
                    if (poolId != null)
                    {
                        objToPoolTable.Remove(o);
                        pool = (int)poolId;
                    }
                }
            }
           
            // A pool id from an object outside the valid range is rejected rather than used as an
            // index.
            if (pool != INVALID_POOL_INDEX)
                 if (pool < 0 || pool >= pools_.Length)
                    throw new ArgumentException("o");

            bool ret;
            if (pool != INVALID_POOL_INDEX)
            {
                ret = pools_[pool].Add(o);
                if (!ret)
                {   // If we couldn't pool this object add it to a new pool, so that we don't
                    // just destroy objects as we go, and avoid checking back into the
                    // pool we just checked it in failing.
                    pool = AddNewObject(o, pool);
                    ret = pool != INVALID_POOL_INDEX;
                }
            }
            else
            {
                pool = AddNewObject(o, INVALID_POOL_INDEX);
                ret = (pool != INVALID_POOL_INDEX);
            }

            if (ret)
            {
                Interlocked.Increment(ref pooledObjectCount_);
                Thread.SetData(slot_, pool);
                if (policy_ != null)
                    policy_.PostPoolObject();
            }
            return ret;
        }
        /// <summary>
        /// Assumes the caller has tried pools until the previous used
        /// one, or up to the next used one, So, we don't bother retrying the
        /// last failed pool, retry from the next one after it.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="skipPool">Pool (or INVALID_POOL_INDEX too)</param>
        /// <returns>Pool that the object got added to, or INVALID_POOL_INDEX (if
        /// the object could not be added to any pool).</returns>
        private int AddNewObject(Object o, int skipPool)
        {
            // The search starts from the thread's last pool or the next round-robin pool, then
            // wraps once through every pool.
            int curPool = GetTlsData();
            if (curPool == INVALID_POOL_INDEX)
                curPool = NextPoolToUse;

            for (int i = 0; i < pools_.Length; ++i)
            {
                if (curPool != skipPool && pools_[curPool].Add(o))
                    return curPool;
                // If this failed last time, don't bother trying
                // again.
                curPool = (curPool + 1) % pools_.Length;
            }
            return INVALID_POOL_INDEX; // Didn't succeed anywhere.
        }

        ///<summary>
        ///Get thread local data about the last used pool.
        /// </summary>
        ///<returns>
        ///INVALID_POOL_INDEX if the last pool used was invalid.
        /// </returns>
        private int GetTlsData()
        {
            Object o = Thread.GetData(slot_);
            // This is -1 when the thread has no slot value yet. An index outside the pool range is
            // treated the same way.
            int data = (o != null ? (int)o : INVALID_POOL_INDEX);
            if (data != INVALID_POOL_INDEX)
            {
                if (data < 0 || data >= pools_.Length)
                    data = INVALID_POOL_INDEX;
            }
            return data;
        }

        // Convenience property for other issuers of POOL_ID.
        public static short InvalidPoolIdValue { get { return (short)(INVALID_POOL_INDEX); } }
    }
}
