namespace IBM.XMS.WMQI
{
	using BinaryReader = System.IO.BinaryReader;
	using BinaryWriter = System.IO.BinaryWriter;


	/// <summary>
	/// Simple Vector clock; similar functionality to java.util.Hashtable
	/// (vector clock are maintained with a 1-1 mapping between sequence numbers and
	/// partition ID, so will not grow beyond bounded size
	/// </summary>
	internal class VectorClock : System.Collections.IEnumerable
	{
		/// <summary>
		/// Maps each partition id to its StampPair, so one entry per partition.
		/// </summary>
		internal System.Collections.Hashtable vc;

		public VectorClock()
		{
			vc = new System.Collections.Hashtable(4, 0.75f);
		}
		virtual public StampPair Insert(long p)
		{
			StampPair s = new StampPair(p, 0L);
			// Hashtable.Add throws if the partition is already present; use Set to update.
			vc.Add(p, s);
			return s;
		}
		virtual public StampPair Insert(long p, long t)
		{
			StampPair s = new StampPair(p, t);
			vc.Add(p, s);
			return s;
		}
		/// <summary>
		/// Get a stamp for this partition (returns 0 if no stamp - no maximum seen)
		/// </summary>
		public long this[long p]
		{
			get
			{
				// A partition that is absent reads as stamp 0.
				StampPair s = (StampPair) vc[p];
				if (s == null)
				{
					return 0;
				}
				return s.stamp;
			}
		}
		virtual public StampPair GetStampPair(long p)
		{
			return (StampPair) vc[p];
		}
		/// <summary>
		/// Ensure a stamp is held for this key
		/// </summary>
		virtual public StampPair ensureStampPair(long p)
		{
			StampPair s = (StampPair) vc[p];
			if (s == null)
			{
				return Insert(p);
			}
			return s;
		}

		/// <summary>
		/// Returns the previous stamp, or 0 for a new partition, so a stored 0 and a missing entry
		/// look the same.
		/// </summary>
		virtual public long Set(long p, long t)
		{
			StampPair s = (StampPair) vc[p];
			if (s == null)
			{
				s = new StampPair(p, t);
				vc.Add(p, s);
				return 0;  // No previous sequence number
			}
			long oldStamp = s.stamp;
			s.stamp = t;
			return oldStamp;
		}

		/// <summary>
		/// Set a stamp and return the StampPair only if a new one was needed
		/// </summary>
		/// <param name="p">
		///           the pid </param>
		/// <param name="t">
		///           the stamp </param>
		/// <returns> null if existing stamp simply updated, or the stamp pair if a new one
		/// was created. </returns>
		virtual public StampPair SetAndReturnIfInserted(long p, long t)
		{
			StampPair s = (StampPair) vc[p];
			if (s == null)
			{
				s = new StampPair(p, t);
				vc.Add(p, s);
				return s;
			}
			s.stamp = t;
			return null;
		}

		/// <summary>
		/// Return an enumeration of StampPair objects </summary>
		/// <returns> enumeration </returns>
		virtual public System.Collections.IEnumerator GetEnumerator()
		{
			return vc.Values.GetEnumerator();
		}
		virtual public int Count
		{
			get
			{
				return vc.Count;
			}
		}
		virtual public VectorClock Clone()
		{
			VectorClock v = new VectorClock();
			System.Collections.IEnumerator e = GetEnumerator();
			while (e.MoveNext())
			{
				StampPair s = (StampPair) e.Current;
				v.Insert(s.pid, s.stamp);
			}
			return v;
		}

		/// <summary>
		/// Keeps only partitions whose stamp is now above the old clock's; partitions missing from
		/// oldvc count as 0, so any positive stamp is kept.
		/// </summary>
		virtual public VectorClock GetIncrementFromOld(VectorClock oldvc)
		{
			System.Collections.IEnumerator e = GetEnumerator();
			VectorClock il = new VectorClock();
			while (e.MoveNext())
			{
				StampPair s = (StampPair) e.Current;
				if (s.stamp > oldvc[s.pid])
				{
					il.Set(s.pid, s.stamp);
				}
			}
			return il;
		}

		public override string ToString()
		{
			System.Collections.IEnumerator e = GetEnumerator();
			string s = "VC=[";
			while (e.MoveNext())
			{
				StampPair p = (StampPair) e.Current;
				s += "(" + p.pid + "," + p.stamp + "),";
			}
			s += "]";
			return s;
		}

		/// <summary>
		/// Format is an Int32 count, then pairs of Int64 pid and stamp; read must follow the same
		/// order.
		/// </summary>
		virtual public void Write(BinaryWriter dos)
		{
			dos.Write(Count);
			System.Collections.IEnumerator e = GetEnumerator();
			while (e.MoveNext())
			{
				StampPair p = (StampPair) e.Current;
				dos.Write(p.pid);
				dos.Write(p.stamp);
			}
		}

		virtual public void read(BinaryReader dis)
		{
			int l = dis.ReadInt32();

			for (int i = 0; i < l; i++)
			{
				long p = dis.ReadInt64();
				long t = dis.ReadInt64();
				// Set rather than Insert, so reading into a clock that already has entries
				// overwrites instead of throwing.
				Set(p, t);
			}
		}
	}
}
