/*
 * RoutingPathList keeps a routing path of destination addresses in one of two forms: an uncoded
 * list of IJsDestinationAddress objects, or coded parallel lists of names, ME id bytes and bus
 * names plus a bit-packed local-only array. A null addrList_ means the coded form is active.
 * Names, MEs, BusNames and LocalOnlys read from whichever form is present. An indexed read, Set,
 * Insert, Remove or Clear first turns the coded form into address objects through CopyLists and
 * then works only on addrList_, so the lists given to the coded constructor are never modified.
 */
namespace IBM.XMS.Formats.MFP.SIB{
    using System;
    using System.Collections;
	using IBM.XMS.Util;
	using IBM.XMS;
	internal sealed class RoutingPathList : AbstractList 
	{

		private static readonly TraceComponent tc = 
			Tr.Register(typeof(RoutingPathList), "XmsFormats", "IBM.XMS.NLS.CWSIFMessages");
			
		/// <summary>
		/// These select which field of each address a ReadOnlyList returns.
		/// </summary>
		private const int NAME_LIST = 1;
		private const int ME_LIST = 2;
		private const int BUS_LIST = 3;
		private const int LOCALONLY_LIST = 4;

		// implementation for uncoded usage
		private IList addrList_;
		


		// implemetation for coded usage
		private IList jmfNames_;
		private IList jmfMEs_;
		private IList jmfBuses_;
		/// <summary>
		/// Entry i's flag is bit i % 8 of byte i / 8.
		/// </summary>
		private byte[] jmfLocalOnlys_;

		static RoutingPathList()
		{
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "Source info: @(#)clients/dotnetclient/src/code/Formats/Mfp/Sib/Impl/RoutingPathList.cs, netClient, nn200, nn200-L140304 1.9.1.1");
            }
		}

		internal RoutingPathList(IList addrList_)
		{
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "RoutingPathList",new Object[] { addrList_ });
            }
					
			// A null argument becomes an empty list so that addrList_ stays non-null, and the
			// object stays in the uncoded form from the start.
			this.addrList_ = addrList_ != null ? addrList_ : new ArrayList();
			
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "RoutingPathList");
            }
		}

		internal RoutingPathList(IList names, byte[] los, IList mes, IList buses)
		{
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc,"RoutingPathList",new Object[] {names, los, mes, buses});
            }
					
			// When names is null, los, mes and buses are ignored and Count is 0. Otherwise
			// CopyLists reads mes and buses at every index of names and los at bit i. So mes and
			// buses need at least as many entries as names, and los needs at least (n + 7) / 8
			// bytes.
			if (names != null)
			{
				// coded constructor
				jmfNames_ = names;
				jmfMEs_ = mes;
				jmfBuses_ = buses;
				jmfLocalOnlys_ = los;
			}
			else 
			{
				jmfNames_ = jmfMEs_ = jmfBuses_ = MessageImpl.EmptyList_;
				jmfLocalOnlys_ = new byte[0];
			}
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "RoutingPathList");
            }
		}


		internal IList Names
		{
			get
			{
			    if (addrList_ == null)
			    {
			        return jmfNames_;
			    }
			    else
			    {
			        // The result is a live view over addrList_ rather than a copy, so later
			        // inserts and removals show through it. Any attempt to change it throws
			        // InvalidOperationException.
			        return new ReadOnlyList(addrList_, NAME_LIST);
			    }
			}		
		}
		
		internal IList MEs
		{
			get
			{
			    if (addrList_ == null)
			    {
			        return jmfMEs_;
			    }
			    else
			    {
			        return new ReadOnlyList(addrList_, ME_LIST);
			    }
			}		
		}
		
		internal IList BusNames
		{
			get
			{
			    if (addrList_ == null)
			    {
			        return jmfBuses_;
			    }
			    else
			    {
			        return new ReadOnlyList(addrList_, BUS_LIST);
			    }
			}	
		}
		
		internal byte[] LocalOnlys
		{
			get
			{
			    if (addrList_ == null)
			    {
			        return jmfLocalOnlys_;
			    }
			    else
			    {
			        int size = addrList_.Count;
			        // Rounds up to whole bytes: 9 addresses need (9 + 7) / 8 = 2 bytes, and entry
			        // 8 lands in bit 0 of byte 1. Each call builds a new array.
			        byte[] lo = new byte[(size + 7) / 8];
			        for (int i = 0; i < size; i++)
			        {
			            setFlag(lo, i, ((IJsDestinationAddress) addrList_[i]).IsLocalOnly);
			        }
			        return lo;
			    }
			}	
		}

		public override int Count
		{
		    get
		    {
		        if (addrList_ != null)
		        {
		            return addrList_.Count;
		        }
		        else
		        {
		            return jmfNames_.Count;
		        }
		    }
		}
		    
		public override Object this[int index]
		{
		    get
		    {
		        if (addrList_ != null)
		        {
		            return addrList_[index];
		        }
		        else
		        {
		            // The first read converts the path to the uncoded form, so later reads of the
		            // same index return the same instance.
		            CopyLists();
		            return addrList_[index];
		        }
		    }
		    set {}
		}
		
		/// <summary>
		/// Returns the value that was replaced.
		/// </summary>
		public Object Set(int index, Object val)
		{
		    if (addrList_ == null)
		    {
		        CopyLists();	
		    }
		    Object ret = addrList_[index];
		    addrList_[index] = val;
		    return ret;
		}
	
		public override void Insert(int index, Object val)
		{
		    if (addrList_ == null)
		    {
		        CopyLists();
		    }
		    addrList_.Insert(index, val);
		}
		
		public Object Remove(int index)
		{
		    if (addrList_ == null)
		    {
		        CopyLists();   
		    }
		    Object ret = addrList_[index];
		    addrList_.RemoveAt(index);
		    return ret;
		}
		
		/// <summary>
		/// Called only while addrList_ is null. It builds one JsDestinationAddressImpl per index,
		/// and a null ME byte array gives a null target ME.
		/// </summary>
		private void CopyLists()
		{
		    addrList_ = new ArrayList();
		    
		    for (int i = 0; i < jmfNames_.Count; i++)
		    {
		        String name = (String) jmfNames_[i];
		        Byte[] me = (Byte[]) jmfMEs_[i];
		        String bus = (String) jmfBuses_[i];
		        bool localOnly = getFlag(jmfLocalOnlys_, i);
		        SIBUuid8 targetME = me == null ? null : new SIBUuid8(me);
		            
		        addrList_.Add(new JsDestinationAddressImpl(name, localOnly, targetME, bus));
		    }
		    
		    // With the coded fields cleared, a non-null addrList_ is the only state left. From
		    // then on the getters return ReadOnlyList views or computed flags.
		    jmfNames_ = jmfMEs_= jmfBuses_ = null;
		    jmfLocalOnlys_ = null;
		}
		
	    /// <summary>
	    /// For index 10 this reads byte 1 with mask 1 &lt;&lt; 2 = 4.
	    /// </summary>
	    private static bool getFlag(byte[] bitflags, int index) 
	    {
	    	byte mask = bitflags[index / 8];
	    	byte indexMask = (byte) (1 << (index % 8));
	        return (mask & indexMask) != 0;
        }


	    /// <summary>
	    /// Reads, changes and writes back the whole byte, so the other seven flags in it are kept.
	    /// </summary>
	    private static void setFlag(byte[] bitflags, int index, bool value)
	    {
	        byte mask = bitflags[index / 8];
	        byte indexMask = (byte) (1 << (index % 8));
            mask = value ? (byte) (mask | indexMask) : (byte) (mask & ~indexMask);
	        bitflags[index / 8] = mask;
	    }	


		protected override Object GetListValue(int index)
		{
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "GetListValue()");
            }
           		 
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetListValue(): index = " + index);
			}
			 
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "GetListValue()");
			}
			
			return this[index];
		}

		protected override void SetListValue(int index, Object value)
		{
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SetListValue()");
            }

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "SetListValue(): index = " + index +" value = " + value);
            }
           
            Set(index, value);
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "SetListValue()");
            }       
		}

		protected override int AddValueToList(Object value)
		{
			if (tc.EntryEnabled) 
			{
				Tr.Entry(tc,"AddValueToList()");
			}
			// Count is captured before the insert, so the return value is the new element's
			// position. With 3 entries, the value goes in at 3 and 3 is returned.
			int index = Count;
			
			Insert(Count, value);

			if (tc.EntryEnabled) 
			{
				Tr.Exit(tc,"AddValueToList()");
			}
			return index;
		}

		protected override void RemoveValueFromList(int index)
		{
			if (tc.EntryEnabled) 
			{
				Tr.Entry(tc,"RemoveValueFromList()");
            }
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "RemoveValueFromList(): index = " + index);
            }
				
			Remove(index);

			if (tc.EntryEnabled) 
			{
				Tr.Exit(tc,"RemoveValueFromList()");
			}
		}
		
		protected override void RemoveValueFromList(Object value)
		{
			if (tc.EntryEnabled) 
			{
				Tr.Entry(tc,"RemoveValueFromList()");
			}
            if (tc.EntryEnabled)
            {
                Tr.Debug(tc, "RemoveValueFromList(): Removing " + value);
            }
		
			try 
			{	
				// remove list element: inefficient but it'll do for now
				for (int index = 0; index < Count; index++) 
				{
				    // Only the first element equal under object.Equals is removed. Reading
				    // this[index] also moves a coded list to the uncoded form.
				    if (object.Equals(this[index], value))
				        {
				        RemoveValueFromList(index);
				        return;
				        }
				}
			} 
			finally 
			{
				if (tc.EntryEnabled) 
				{
					Tr.Exit(tc,"RemoveValueFromList(Object)");
				}
			}
		}

		protected override void ClearList()
		{
		    // Conversion comes first so that Clear empties the new addrList_ rather than a list
		    // passed to the constructor or the shared empty list.
		    if (addrList_ == null)
		    {
		        CopyLists();
		    }
		    
		    addrList_.Clear();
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

		internal class BusNameList : ArrayList 
		{
			public override IEnumerator GetEnumerator(int index, int count) {
				return base.GetEnumerator(index, count);
			}

			public override  IEnumerator GetEnumerator() {
				return base.GetEnumerator();
			}
		
		}

		/// <summary>
		/// This is a view that projects one field of each address in the wrapped list; every
		/// mutating operation throws.
		/// </summary>
		private class ReadOnlyList : AbstractList
		{
			private IList list_;
			private int type_;

			protected internal ReadOnlyList(IList list, int type)
			{
				list_ = list;
				type_ = type;
			}

            public override int Count
            {
                get
                {
					return list_.Count;
				}
			}

            public override bool IsFixedSize
            {
                get
                {
					return false;
				}
			}

            public override bool IsReadOnly
            {
                get
                {
					return true;
				}
			}


			protected override int AddValueToList(Object value)
			{
				throw new System.InvalidOperationException();
			}

			protected override void ClearList()
			{
				throw new System.InvalidOperationException();
			}

			protected override Object GetListValue(int index)
			{
				IJsDestinationAddress addr = (IJsDestinationAddress) list_[index];
                       
				// A type_ value other than the three handled cases falls through and yields null
				// for every element.
				switch (type_)
				{
					case NAME_LIST :
						return addr.DestinationName;
					case ME_LIST :
						SIBUuid8 me = addr.ME;
						// The ME id is returned as bytes, so MEs has the same element type in both
						// forms.
						return me == null ? null : me.ToByteArray();
					case BUS_LIST :
						return addr.BusName;
				}
				return null;
			}

			protected override void SetListValue(int index, Object value)
			{
				throw new System.InvalidOperationException();
			}


			protected override void RemoveValueFromList(int index)
			{
				throw new System.InvalidOperationException();
			}


			protected override void RemoveValueFromList(Object value)
			{
				throw new System.InvalidOperationException();
			}
		}
	}
}
