/*
 * Holds the values agreed in a connection handshake. Each property reads and writes one entry of a
 * single Hashtable, keyed by its own member of a private enumeration. Nothing is stored until a
 * setter runs, so each getter depends on its setter having been called first.
 */
using System.Collections;
using IBM.XMS.SIB;
using IBM.XMS.SIB.JFAP;

namespace IBM.XMS.SIB.Comms.Client
{
	internal class CATHandshakeProperties:IHandshakeProperties
	{
	    private const int HASHTABLE_CAPACITY = 8;

		/// <summary>
		/// Key values start at 1, and each property uses exactly one member, so adding a property
		/// needs a new member here.
		/// </summary>
		private enum Keys {MAJOR_VERSION = 1, MINOR_VERSION, FAP_LEVEL, MAX_MESSAGE_SIZE,		
		                   HEARTBEAT_INTERVAL, SOURCE_ME_NAME, CAPABILITIES, MAX_TRANS_SIZE, PRODUCT_ID};
		
		private Hashtable hashTable_;

		public CATHandshakeProperties(): base()
		{
			hashTable_ = new Hashtable(HASHTABLE_CAPACITY);
		}

		public short MinorVersion
		{
			get
			{
				// Unboxes the stored object. If MinorVersion was never set, the lookup yields null
				// and the cast to short throws NullReferenceException instead of returning zero.
				return (short)hashTable_[Keys.MINOR_VERSION];
			}
			set
			{
				hashTable_[Keys.MINOR_VERSION] = value;
			}
		}

		public short MajorVersion
		{
			get
			{
                return (short)hashTable_[Keys.MAJOR_VERSION];
			}
			set
			{
				hashTable_[Keys.MAJOR_VERSION] = value;			
			}
		}

		public short FAPLevel
		{
			get
			{
                return (short)hashTable_[Keys.FAP_LEVEL];
			}
			set
			{
                hashTable_[Keys.FAP_LEVEL] = value;
			}
		}

		public long MaxMessageSize
		{
			get
			{
                return (long)hashTable_[Keys.MAX_MESSAGE_SIZE];
			}
			set
			{
                hashTable_[Keys.MAX_MESSAGE_SIZE] = value;
			}
		}

		public short HeartbeatInterval
		{
			get
			{
                return (short)hashTable_[Keys.HEARTBEAT_INTERVAL];
			}
			set
			{
                hashTable_[Keys.HEARTBEAT_INTERVAL] = value;
			}
		}

		public string SourceMEName
		{
			get
			{
                // A string is a reference type, so an unset name comes back as null instead of
                // throwing.
                return (string)hashTable_[Keys.SOURCE_ME_NAME];
			}
			set
			{
                hashTable_[Keys.SOURCE_ME_NAME] = value;
			}
		}

		public short Capabilities
		{
			get
			{
                return (short)hashTable_[Keys.CAPABILITIES];
			}
			set
			{
                hashTable_[Keys.CAPABILITIES] = value;
			}
		}

		public int MaxTransmissionSize
		{
			get
			{
                return (int) hashTable_[Keys.MAX_TRANS_SIZE];
			}
			set
			{
                hashTable_[Keys.MAX_TRANS_SIZE] = value;
			}
		}

        public ProductId ProductId
        {
            get
            {
                return (ProductId)hashTable_[Keys.PRODUCT_ID];
            }
            set
            {
                hashTable_[Keys.PRODUCT_ID] = value;
            }
        }
    }
}
