using System;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// This is the class that implements WmqiMulticastTopicsUpdateMessage, it provides 
    /// the functionality for <CODE>WmqiMulticastTopicsUpdateMessageImpl</CODE>.
    /// </summary>
    /// <seealso cref="IWmqiMulticastTopicsUpdateMessage"/>	
    class WmqiMulticastTopicsUpdateMessageImpl : WmqiControlMessageImpl, IWmqiMulticastTopicsUpdateMessage
    {
        private static readonly TraceComponent tc =
                Tr.Register(typeof(WmqiMulticastTopicsUpdateMessageImpl),
                          "XmsFormats",
                          "IBM.XMS.NLS.CWSIFMessages");

        // Choice field selecting the content area
        private const int DataChoiceField = 162;

        // Content area choice for a multicast topics update message
        private const int MulticastTopicsUpdateMessageChoice = 34;

        // Field holding the topics table
        private const int TopicsTableField = 103;


        /// <summary>
        /// Cached view of the topics table, filled on first read or on set; UpdateDataFields writes
        /// it back to the JMO when it has changed.
        /// </summary>
        private WmqiMsgTable topicsTable = null;


        /// <summary>
        /// Constructs an WmqiMulticastTopicsUpdateMessageImpl.
        /// </summary>
        /// <exception cref="MessageFormatException">if there is an error
        /// in implementation</exception>
        internal WmqiMulticastTopicsUpdateMessageImpl()
            : base()
        {
        }

            
        /// <summary>
        /// Constructs an WmqiMulticastTopicsUpdateMessageImpl with the given flag.
        /// </summary>
        /// <exception cref="MessageFormatException">if there is an error
        /// in implementation</exception>
        internal WmqiMulticastTopicsUpdateMessageImpl(int flag)
            : base(flag)
        {
            /////////////////// Initialize the content area ///////////////////
            jmo_.SetChoiceField(DataChoiceField, MulticastTopicsUpdateMessageChoice);
            // Setting null goes through the setter, which stores an empty eight-column table, so
            // new messages always carry a table.
            TopicsTable = null;
        }
            
            
        /// <summary>
        /// Constructs a WmqiMulticastTopicsUpdateMessageImpl object representing 
        /// an input JMO.
        /// </summary>
        /// <param name="inJmo">inbound JMO
        /// in implementation</param>
        internal WmqiMulticastTopicsUpdateMessageImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
        }


        /// <summary>
        /// Returns the approximate length of the payload in bytes.
        /// </summary>
        /// <returns> the length</returns>
        protected override int GuessPayloadLength
        {
            // Larger estimate than the other control messages because this payload carries a
            // table.
            get { return 100; }
        }



        /// <summary>
        /// Sets the "ClearedTopics" and "RestoredTopics" public values in 
        /// the message table for WmqiMulticastTopicsUpdateMessage. The table 
        /// structure is
        /// <CODE>String Table (string topicSpace, int wildcardValue,
        /// byte[] uniqueMqTopicName, string mqTopicString, int inquirePublish, 
        /// int inquireSubscribe, boolean authorizationRequired)</CODE>.
        /// </summary>
        /// <param name="stbl">the new table</param>
        public IWmqiTable TopicsTable
        {
            get 
            {
                if (topicsTable == null)
                {
                    // Read once and cached, so later edits to the returned table change this
                    // cached object, and they only reach the JMO through UpdateDataFields.
                    topicsTable =
                        jmo_.GetTableField(TopicsTableField, new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });
                }

                return topicsTable;
            }

            set 
            {
                if (value == null)
                {
                    // Null is replaced by an empty table with eight columns, matching the eight
                    // column indexes passed below.
                    value = new WmqiMsgTable(null, 8);
                }
                // The column index list must match the one used on read, or the columns would map
                // differently on read and write.
                jmo_.SetTableField(value, TopicsTableField, new int[] { 0, 1, 2, 3, 4, 5, 6, 7 });
               
                topicsTable = (WmqiMsgTable)value;
            }
        }

        /// <summary>
        /// This method updates the local data fields from the underlying 
        /// JMO object. The methods is called from beforeWrite() just prior 
        /// to flattening the JMO object.
        /// <exception cref = "MessageFormatException">if there is an error
        /// in implementation</exception>
        /// </summary>
        protected internal override void UpdateDataFields()
        {
            // Base fields are updated first, then the table, before the JMO is flattened.
            base.UpdateDataFields();

            if ((topicsTable != null) && topicsTable.IsChanged)
            {
                // Assigning the cached table back through the setter copies its edits into the JMO
                // field.
                TopicsTable = topicsTable;
            }
        }
    }
}
