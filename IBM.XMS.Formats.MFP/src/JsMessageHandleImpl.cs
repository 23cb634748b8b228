using System;
using System.Text;
using IBM.XMS.Core;
using IBM.XMS.Util;

using MfpTr = IBM.XMS.Util.Tr;
using MfpTraceComponent = IBM.XMS.Util.TraceComponent;

namespace IBM.XMS.Formats.MFP
{
    /// <summary>
    /// The JS implementation of SIMessageHandle. It comprises an SIBUuid8 
    /// (which identifies the message engine that created the message
    /// and give it a unique ID) and a value which is locally unique for that message engine
    /// </summary>
    [Serializable]
    sealed internal class JsMessageHandleImpl : JsMessageHandle, SIMessageHandle
    {

        private static readonly MfpTraceComponent tc = MfpTr.Register(typeof(JsMessageHandleImpl), MFPTraceConstants.MSG_GROUP, MFPTraceConstants.MSG_BUNDLE);

        private SIBUuid8 uuid;

        private long lvalue;

        /// <summary>
        /// Lazily computed cache, where 0 means not yet computed. A hash that truly comes out as 0
        /// is recomputed on every call, which is harmless because uuid and lvalue are set only in
        /// the constructor.
        /// </summary>
        private int hashcode;

        static JsMessageHandleImpl()
        {
            if (tc.DebugEnabled)
            {
                MfpTr.Debug(tc, "@(#)clients/dotnetclient/src/code/Formats/Mfp/Impl/JsMessageHandleImpl.cs, netClient, nn200, nn200-L140304 1.8.1.1");
            }
        }

        internal JsMessageHandleImpl(SIBUuid8 uuid, long value)
        {
            if (tc.EntryEnabled)
                MfpTr.Entry(tc, "init", new object[2] { uuid, value });

            this.uuid = uuid;
            this.lvalue = value;

            if (tc.EntryEnabled)
                MfpTr.Exit(tc, "init");
        }

        /// <summary>
        /// Returns the SIBUuid8 which uniquely identifies the message engine which created
        /// this handle
        /// </summary>
        public SIBUuid8 SystemMessageSourceUuid
        {
            get
            {
                return uuid;
            }
        }

        /// <summary>
        /// Returns the value which identifies the specific message to which this handle refers.
        /// </summary>
        public long SystemMessageValue
        {
            get
            {
                return lvalue;
            }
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
                return false;
            }

            JsMessageHandleImpl other = (JsMessageHandleImpl)obj;

            if (lvalue != other.lvalue)
            {
                return false;
            }

            if (uuid == other.uuid)
            {
                return true;
            }

            if (uuid != null && (uuid).Equals(other.uuid))
            {
                return true;
            }

            return false;
        }
        public override int GetHashCode()
        {
            if (hashcode == 0)
            {
                long lhashcode = 0;
                if (uuid != null)
                {
                    lhashcode = uuid.GetHashCode();
                }
                // For example, a uuid hash of 100 and lvalue 5 give 105. The remainder keeps the
                // result within int range but can be negative when the sum is negative.
                lhashcode = (lhashcode + lvalue) % Int32.MaxValue;
                hashcode = (int)lhashcode;
            }
            return (hashcode);
        }

        /// <summary>
        /// Formats as uuid + "_" + value, for example "ffffffff_100". Returns null when there is no
        /// uuid.
        /// </summary>
        public override String ToString()
        {
            if (uuid != null)
            {
                StringBuilder result = new StringBuilder(uuid == null ? "null" : uuid.ToString()); 
                result.Append(MfpConstants.MESSAGE_HANDLE_SEPARATOR);
                result.Append(lvalue.ToString());
                return (result.ToString());
            }
            return (null);
        }
    }
}
