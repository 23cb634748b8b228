/*
 * Holds one destination address: its name, local-only flag, messaging-engine id, bus name and two
 * multicast flags. The name and local-only flag are set only by the constructor, while ME, BusName
 * and the multicast flags can change later. IsTemporary is worked out from the name on first read
 * and cached. Equality compares name, bus name and engine id, while the hash code uses only name
 * and bus name.
 */
using System;
using IBM.XMS.Core;
using IBM.XMS.Util;

using MfpTr = IBM.XMS.Util.Tr;
using MfpTraceComponent = IBM.XMS.Util.TraceComponent;

namespace IBM.XMS.Formats.MFP
{
    /// <summary>
    /// Encapsulated description of a destination.
    /// </summary>
    sealed internal class JsDestinationAddressImpl : IJsDestinationAddress, ISIDestinationAddress
    {

        private static readonly MfpTraceComponent tc = MfpTr.Register(typeof(JsDestinationAddressImpl), MFPTraceConstants.MSG_GROUP, MFPTraceConstants.MSG_BUNDLE);

        private const String TEMPORARY_QUEUE_DESTINATION_PREFIX = "_Q";
        private const String TEMPORARY_TOPIC_DESTINATION_PREFIX = "_T";

        private string destinationName_;

        private bool localOnly_;
        private SIBUuid8 meId_;
        private String busName_;
        /// <summary>
        /// Both multicast flags start false and change only through their setters; nothing derives
        /// them from the name.
        /// </summary>
        private bool multicastEnabled_ = false;
        private bool reliableMulticast_ = false;
        private bool temporary_ = false;
        private bool temporarySet_ = false;

        internal JsDestinationAddressImpl(string destinationName,
            bool localOnly,
            SIBUuid8 meId,
            String busName)
        {
            this.destinationName_ = destinationName;
            this.localOnly_ = localOnly;
            this.meId_ = meId;
            this.busName_ = busName;
        }

        public bool IsLocalOnly
        {
            get
            {
                return localOnly_;
            }
        }

        public SIBUuid8 ME
        {
            get
            {
                return meId_;
            }
            set
            {
                meId_ = value;
            }
        }

        public String BusName
        {
            get
            {
                return busName_;
            }
            // BusName feeds GetHashCode, so changing it while the address sits in a hash-based
            // collection leaves the entry filed under the old hash.
            set
            {
                busName_ = value;
            }
        }

        #region ISIDestinationAddress Members

        /// <summary>
        /// Returns the name of the destination.
        /// </summary>
        public String DestinationName
        {
            get
            {
                return destinationName_;
            }
        }

        /// <summary>
        /// Returns the name of the bus.
        /// </summary>
        string ISIDestinationAddress.BusName
        {
            get
            {
                return busName_;
            }
        }

        /// <summary>
        /// Indicates whether the destination is temporary.
        /// </summary>
        bool ISIDestinationAddress.IsTemporary
        {
            get
            {
                // The first read decides and caches, which stays valid because destinationName_ is
                // never reassigned after the constructor. A name such as "_Qabc" or "_Tabc" counts
                // as temporary. Factory system names such as "_P_{id}" do not. A null name throws
                // NullReferenceException here.
                if (!temporarySet_)
                {
                    if (destinationName_.StartsWith(TEMPORARY_QUEUE_DESTINATION_PREFIX) ||
                         destinationName_.StartsWith(TEMPORARY_TOPIC_DESTINATION_PREFIX))
                    {
                        temporary_ = true;
                    }
                    temporarySet_ = true;
                }
                return temporary_;
            }
        }

        /// <summary>
        /// Enables multicast.
        /// </summary>
        public bool MulticastEnabled
        {
            get
            {
                return multicastEnabled_;
            }
            set
            {
                multicastEnabled_ = value;
            }
        }

        /// <summary>
        /// Indicates whether multicast is reliable.
        /// </summary>
        public bool ReliableMulticast
        {
            get
            {
                return reliableMulticast_;
            }
            set
            {
                reliableMulticast_ = value;
            }
        }

        #endregion

        #region Object overrides

        /// <summary>
        /// Adds the name and bus-name string hashes, each counted as 0 when null; int addition
        /// wraps on overflow in the default unchecked context. Addresses differing only in engine
        /// id or flags therefore share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 0;

            if (destinationName_ != null)
            {
                result = destinationName_.GetHashCode();
            }

            if (busName_ != null)
            {
                result += busName_.GetHashCode();
            }
            return result;
        }

        public override bool Equals(Object obj)
        {
            if (this == obj)
            {
                return true;
            }

            if (obj == null)
            {
                return false;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            // Now we know they're both the same type
            if (obj.GetHashCode() != GetHashCode())
            {
                // A hash mismatch rules out equality early, which holds because GetHashCode covers
                // only name and bus name, both of which Equals also compares.
                return false;
            }

            JsDestinationAddressImpl other = (JsDestinationAddressImpl)obj;

            // String == compares by value and treats two nulls as equal, so a null name matches
            // only another null name.
            if (!(other.DestinationName == destinationName_))
            {
                if (destinationName_ == null || !destinationName_.Equals(other.DestinationName))
                {
                    return false;
                }
            }

            if (!(other.BusName == busName_))
            {
                if (busName_ == null || !busName_.Equals(other.busName_))
                {
                    return false;
                }
            }

            // When the ME references differ, SIBUuid8.Equals decides; a null engine id on this
            // side against a non-null one on the other is unequal.
            if (!(meId_ == other.ME))
            {
                if (meId_ == null || !(meId_).Equals(other.ME))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Produces "[ name, localOnly, meId, busName ]" with null parts left empty, for example "[
        /// Q1, False, , bus1 ]" for a null engine id.
        /// </summary>
        public override String ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append("[ ");
            s.Append(destinationName_);
            s.Append(", ");
            s.Append(localOnly_);
            s.Append(", ");
            s.Append(meId_ == null ? null : meId_.ToString());
            s.Append(", ");
            s.Append(busName_);
            s.Append(" ]");
            return s.ToString();
        }

        #endregion
    }
}
