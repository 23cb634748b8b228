using System;
using System.Collections;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// Class to provide wrapping around array objects of the String type
	/// </summary>
	internal class StringArrayWrapper
	{
        /// <summary>
        /// Strings in the path are split at the first ':' into destination and bus, for example
        /// "Q1:BUS2" becomes destination "Q1" on bus "BUS2".
        /// </summary>
        public const String BUS_SEPARATOR  = ":";

        private IList fullMsgPath_;

        public StringArrayWrapper( IList siDests)
        {
            this.fullMsgPath_ = siDests;
        }
        /// <summary>
        /// Create new instance providing the specified strings.
        /// </summary>
        /// <param name="data">Array of strings to be wrapped</param>
        /// <returns>Wrapped array.</returns>
        public static StringArrayWrapper Create(String[] data, String bigDestName)
        {
            int numSIDsInPath = 0;
            if (data != null)
            {
                numSIDsInPath = data.Length;
            }

            // Capacity leaves room for one extra entry, the bigDestName appended after the path.
            IList fullEnrouteDestPath = new ArrayList(numSIDsInPath+1);

            // With null or empty data, bigDestName is ignored and the list stays empty.
            // MsgForwardRoutingPath, Array, CorePath and ProducerSIDestAddress all then throw on
            // the empty list.
            if (numSIDsInPath > 0)
            {
                for (int i = 0; i < numSIDsInPath; i++)
                {
                    String destination = data[i];
                    String busName = null;
                    if (destination.IndexOf(":") != -1)
                    {
                        busName = destination.Substring(destination.IndexOf(":") + 1);
                        destination = destination.Substring(0, destination.IndexOf(":"));
                    }
                    try
                    {
                        IBM.XMS.Core.ISIDestinationAddress dest = IBM.XMS.Core.SIDestinationAddressFactory.Instance.CreateSIDestinationAddress(destination, busName);
                        fullEnrouteDestPath.Add(dest);
                    }
                    catch (Exception e)
                    {
                        // The failure is wrapped in an XMSException and thrown to the caller.
                        XMSException newE = new XMSException(e.Message);
                        newE.LinkedException = e;
                        throw newE;
                    }
                }

                if (bigDestName != null)
                {
                    try
                    {
                       IBM.XMS.Core.ISIDestinationAddress dest = IBM.XMS.Core.SIDestinationAddressFactory.Instance.CreateSIDestinationAddress(bigDestName, null);
                       fullEnrouteDestPath.Add(dest);
                    }
                    catch (Exception e)
                    {
                        XMSException newE = new XMSException(e.Message);
                        newE.LinkedException = e;
                        throw newE;
                    }
                }
            }
            
            return new StringArrayWrapper(fullEnrouteDestPath);
		}

        public IList MsgForwardRoutingPath
        {
            // Drops the first entry, so a path [A, B, C] yields [B, C].
            get
            {
                ArrayList forwardPath = new ArrayList(this.fullMsgPath_);
                forwardPath.RemoveAt(0);
                return forwardPath;

            }
        }

        public String[] Array
        {
            get
            {
                String[] strArray = null;                
                // The last entry is left out, so the result matches CorePath as names only. For
                // [A, B, C] this gives {"A","B"}.
                strArray = new String[this.fullMsgPath_.Count-1];

                for (int i = 0; i < strArray.Length; i++)
                {
                    strArray[i] = ((IBM.XMS.Core.ISIDestinationAddress)this.fullMsgPath_[i]).DestinationName;
                }

                return strArray;
            }
        }

		/// <summary>
		/// Tests if the specified object is equal to the wrapped string
		/// array.
		/// </summary>
		/// <param name="that">Other string array (ought to be, anyway).</param>
		/// <returns>True if the that array matches the wrapper.</returns>
		public override bool Equals( Object that)
		{
			if (that == null) return false;
			if (this == that) return true;
			if (that is StringArrayWrapper)
			{
				StringArrayWrapper thatWrapper = (StringArrayWrapper) that;
                if (thatWrapper.fullMsgPath_ == this.fullMsgPath_)
                    return true;
                if (thatWrapper.fullMsgPath_.Count != this.fullMsgPath_.Count)
					return false;

                for (int i = 0; i < this.fullMsgPath_.Count; i++)
				{
                    if (!thatWrapper.fullMsgPath_[i].Equals(this.fullMsgPath_[i]))
						return false;
				}
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns the hash code.
		/// </summary>
		public override int GetHashCode()
		{
			// The hash is computed from the elements, matching the element-wise equality.
			if (this.fullMsgPath_ == null) return 0;
			int hash = 17;
			foreach (Object item in this.fullMsgPath_)
			{
				hash = unchecked(hash * 31 + (item != null ? item.GetHashCode() : 0));
			}
			return hash;
		}

        public IList CorePath
        {
            get
            {
                ArrayList core = new ArrayList(this.fullMsgPath_);
                // Drops the last entry, usually the bigDestName appended by Create, so [A, B, C]
                // becomes [A, B].
                core.RemoveAt(this.fullMsgPath_.Count - 1);
                return core;
            }
        }

        public IBM.XMS.Core.ISIDestinationAddress ProducerSIDestAddress
        {
            get
            {
                return (IBM.XMS.Core.ISIDestinationAddress)this.fullMsgPath_[0];
            }
        }

		/// <summary>
		/// ToString shows the destinations of the core path to aid debugging
		/// </summary>
		/// <returns>String which lists the destinations and their bus names.</returns>
		public override string ToString()
		{
            String str = "";

            IList core = CorePath;
            int i = 0;
            foreach (IBM.XMS.Core.ISIDestinationAddress dest in core)
			{
                if (i++ != 0)
                    str += "<#>";
                str += dest.DestinationName;
                if (dest.BusName != null && dest.BusName != "")
                   str = str + ":" + dest.BusName;
            }
            return str;
        }


    }


}
