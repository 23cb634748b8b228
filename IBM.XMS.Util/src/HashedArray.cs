using System;

namespace IBM.XMS.Util
{
    /// <summary>
    /// A hash table of elements keyed by their own long Index: Set stores an element (replacing
    /// one with the same index) and Get finds it again. Each bucket is an array that starts at
    /// the given size and doubles when full.
    /// </summary>
    public class HashedArray
    {
        /// <summary>
        /// An element that can be held in a HashedArray.
        /// </summary>
        public interface Element
        {
            long Index { get; }
        }

        private readonly Element[][] buckets_;
        private readonly int[] counts_;
        private readonly int bucketSize_;

        public HashedArray(int buckets, int bucketSize)
        {
            buckets_ = new Element[buckets][];
            counts_ = new int[buckets];
            bucketSize_ = Math.Max(1, bucketSize);
        }

        private int BucketOf(long index)
        {
            return (int)((index & Int64.MaxValue) % buckets_.Length);
        }

        public Element Get(long index)
        {
            lock (this)
            {
                int b = BucketOf(index);
                Element[] bucket = buckets_[b];
                for (int i = 0; i < counts_[b]; i++)
                {
                    if (bucket[i].Index == index)
                    {
                        return bucket[i];
                    }
                }
                return null;
            }
        }

        public void Set(Element element)
        {
            lock (this)
            {
                long index = element.Index;
                int b = BucketOf(index);
                Element[] bucket = buckets_[b];
                if (bucket == null)
                {
                    bucket = buckets_[b] = new Element[bucketSize_];
                }
                for (int i = 0; i < counts_[b]; i++)
                {
                    if (bucket[i].Index == index)
                    {
                        bucket[i] = element;
                        return;
                    }
                }
                if (counts_[b] == bucket.Length)
                {
                    Element[] bigger = new Element[bucket.Length * 2];
                    Array.Copy(bucket, bigger, bucket.Length);
                    bucket = buckets_[b] = bigger;
                }
                bucket[counts_[b]++] = element;
            }
        }
    }
}
