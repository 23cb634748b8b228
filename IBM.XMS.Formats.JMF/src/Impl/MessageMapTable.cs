using System;
using System.Collections;

using IBM.XMS.Util;

namespace IBM.XMS.Formats.JMF.Impl
{
	/// <summary>
	/// Summary description for MessageMapTable.
	/// </summary>
	/// ---------------------------------------------------------------------
	/// 
	/// <summary> 
	/// Holds the encoding of the different multiChoice codes which pertain to
	/// multiChoice-sensitive messages. This allows us to encode the fields of a
	/// message that are pertinant to a given multichoice value.
	/// </summary>
	internal sealed class MessageMapTable 
	{
        /// <summary>
        /// Up to this many codes use a dense array indexed by code; above it, a hashtable keyed by
        /// the BigInteger code is used.
        /// </summary>
        private const int LIMIT = 8192;

        private MessageMap[] array;
        private Hashtable hashTable;

		/// <summary>
		/// </summary>
		public MessageMapTable(BigInteger capacity)
		{
			int cap = Int32.MaxValue;
			// Capacities of 32 or more bits are set to Int32.MaxValue, which always selects the
			// hashtable.
			if (capacity.BitLength < 32) cap = capacity.ToInt();
			
			if (cap <= LIMIT) 
			{
				array = new MessageMap[cap];
			} 
			else 
			{
				hashTable = new Hashtable();
			}
		}

        public MessageMap GetMap(BigInteger index)
        {
            if (array != null)
            {
                // With the array form, an index outside the capacity throws instead of returning
                // null.
                return array[index.ToInt()];
            }
            else
            {
                return (MessageMap)hashTable[index];
            }
        }
        public void Set(MessageMap value)
        {
            if (array != null)
            {
                array[value.multiChoice.ToInt()] = value;
            }
            else
            {
                hashTable[value.multiChoice] = value;
            }
        }
	}
}
