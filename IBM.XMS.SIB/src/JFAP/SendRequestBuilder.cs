/*
 * Splits one outgoing send, held as an array of byte buffers, into packets that each fit the
 * connection's maximum transmission size. A caller first calls one of the Reset overloads, which
 * records the send, totals the bytes across the buffers, counts the packets needed and picks the
 * first layout. The caller then drives the object as an IEnumerator: each MoveNext builds one
 * packet into a single reused SendPacket, exposed by Current, and stores the layout to build next.
 * A conversation send that fits goes out as one conversation packet; a larger one becomes a
 * segment start, any segment middles needed, and a segment end.
 */
namespace IBM.XMS.SIB.JFAP
{
    using System;
    using System.Collections;
    using IBM.XMS;
    using IBM.XMS.Util;

    using IBM.XMS.SIB.JFAP.Packets;
    using PrimaryHeader=IBM.XMS.SIB.JFAP.Packets.PrimaryHeader;

    /// <summary>
    /// Reusable between sends: Reset reinitialises the state, and Clear drops references once a
    /// send is finished.
    /// </summary>
    class SendRequestBuilder : IEnumerator
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(SendRequestBuilder), "XmsSibJFAP", "IBM.XMS.NLS.CWSIJMessages");

        /// <summary>
        /// Gates Current; it is set only while the last MoveNext built a packet.
        /// </summary>
        bool                  validPacket_;
        JFAPConnection        connection_;
        IConversation         conversation_;
        JFAPSegmentType       segmentType_;
        IoPriority            priority_;
        IByteBuffer[]         data_;
        int                   dataSize_;
        ushort                requestNumber_;
        IBM.XMS.SIB.JFAP.Packets.PrimaryHeader.FlagSet flags_;
        /// <summary>
        /// Passed into every packet layout built for this send.
        /// </summary>
        SendRequest           owningRequest_;
        /// <summary>
        /// Index of the first buffer in data_ that has not been fully placed in a packet. It is not
        /// advanced past a buffer that was only partly copied, so the next packet resumes from that
        /// same buffer.
        /// </summary>
        int                   nextBufToProcessIndex_;
        /// <summary>
        /// Bytes of the send not yet placed in any packet; it reaches 0 once the last packet is
        /// built.
        /// </summary>
        int                   dataSizeRemaining_;
        
        int                   numPacketsNeeded_;
        int                   numPacketsBuilt_;

        /// <summary>
        /// One packet object for the builder's lifetime; each MoveNext overwrites its layout, so
        /// the consumer must finish with Current before calling MoveNext again.
        /// </summary>
        SendPacket            currSendPacket_;

        /// <summary>
        /// Layout of the packet the next MoveNext will build; Unknown means nothing is left.
        /// </summary>
        TransmissionLayout    nextLayout_;
       

        public SendRequestBuilder()
        {
            this.currSendPacket_ = new SendPacket();
        }

        public IConversation Conversation
        {
            get
            {
                return conversation_;
            }
        }

        public JFAPSegmentType JFAPSegmentType
        {
            get
            {
                return segmentType_;
            }
        }

        public ushort RequestNumber
        {
            get
            {
                return requestNumber_;
            }
        }

        public IoPriority Priority
        {
            get
            {
                return priority_;
            }

            set
            {
                priority_ = value;
            }
        }
        /// <summary>
        /// Sets all fields to the same values that would be passed to a constructor
        /// </summary>
        private void SetFields( JFAPConnection         connection,
        						IByteBuffer[]          data,           
        						IoPriority             priority,
        						bool                   pooled,
        						bool                   exchange,
           	                    JFAPSegmentType        segmentType,
  								ushort                 requestNumber,
								IConversation          conversation,
            					SendRequest            owningRequest)
        {
            this.connection_   = connection;
            this.data_         = data;
            this.priority_     = priority;
            this.owningRequest_= owningRequest;
            
            // Progress counters are cleared here so that a builder used for an earlier send starts
            // again from the first buffer.
            nextBufToProcessIndex_ = 0;

            numPacketsBuilt_ = 0;

            this.validPacket_ = false;

            // Flags are rebuilt from scratch on every reset; pooled and exchange may both be set.
            this.flags_ = 0;
            if (pooled)
            {
                this.flags_ |= PrimaryHeader.FlagSet.PooledStorage;
            }

            if (exchange)
            {
                this.flags_ |= PrimaryHeader.FlagSet.Exchange;
            }

            this.segmentType_ = segmentType;

            this.requestNumber_  = requestNumber;

            this.conversation_   = conversation;

            this.dataSize_ = 0;
            // A null data array leaves the size at 0, which still yields one packet.
            if (data != null)
            {
                for (int i = 0 ; i < data.Length ; ++i)
                {
                    this.dataSize_ += data[i].NumberRemaining;
                }
            }
            this.dataSizeRemaining_ = this.dataSize_;
        }

        
        /// <summary>
        /// Re-initialise the state of a SendRequestBuilder object so that it represents
        /// a send request for a send on a previously established conversation.
        /// </summary>
        public void Reset(  JFAPConnection         connection,
					        IByteBuffer[]          data,           
					        IoPriority             priority,
					        bool                   pooled,
					        bool                   exchange,
					   	    JFAPSegmentType        segmentType,
							ushort                 requestNumber,
							IConversation          conversation,
		                    SendRequest            owningRequest)
	    {
            if (tc.EntryEnabled) Tr.Entry(tc, "Reset()");
            if (tc.DebugEnabled) Tr.Debug(tc, "Reset(): Parameters:");
            if (tc.DebugEnabled) Tr.Debug(tc, "connection = " + connection);
            if (tc.DebugEnabled) Tr.Debug(tc, "data = " + data);
            if (tc.DebugEnabled) Tr.Debug(tc, "priority = " + priority);
            if (tc.DebugEnabled) Tr.Debug(tc, "pooled = " + pooled);
            if (tc.DebugEnabled) Tr.Debug(tc, "exchange = " + exchange);
            if (tc.DebugEnabled) Tr.Debug(tc, "segmentType = " + segmentType);
            if (tc.DebugEnabled) Tr.Debug(tc, "requestNumber = " + requestNumber);
            if (tc.DebugEnabled) Tr.Debug(tc, "conversation = " + conversation);

            
            // Request number and conversation are kept so that every segment of this send carries
            // them.
            SetFields(connection, data, priority, pooled, exchange,
                      segmentType, requestNumber, conversation, owningRequest);

            // Calculate how many packets will be needed to send this message.
            int fullSegmentRequestSize =   
                this.dataSize_ + 
                PrimaryHeader.HeaderLength + ConversationHeader.HeaderLength;

            // The test is strictly greater, so a send whose data plus the two headers exactly
            // equals the limit still goes as one conversation packet.
            if (fullSegmentRequestSize > connection.MaxTransmissionSize)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "Reset(): Segmenting.");

                this.nextLayout_ = TransmissionLayout.SegmentStart;
                this.numPacketsNeeded_ = 1;

                // The number of data bytes we can fit in the segment start packet
                int maxDataInSegStart = connection.MaxTransmissionSize - 
                    (PrimaryHeader.HeaderLength + ConversationHeader.HeaderLength + SegmentStartHeader.HeaderLength);
                // Say the limit is 100, the primary and conversation headers total 20, the segment
                // start header is 8, and the data is 250 bytes. The start packet then holds 72
                // bytes, leaving 178.
                int remainingData = dataSize_ - maxDataInSegStart;
                int dataInSegment = connection.MaxTransmissionSize -
                    (ConversationHeader.HeaderLength + PrimaryHeader.HeaderLength);

                // Continuing the example, each later packet holds 80 bytes; 178 / 80 = 2 with 18
                // left over, so one more is added, giving 4 packets.
                this.numPacketsNeeded_ += remainingData / dataInSegment;
                if (remainingData % dataInSegment > 0)
                {
                    ++this.numPacketsNeeded_;
                }
            }
            else
            {
                // The whole send fits, so BuildConversationSegment takes its single-packet path.
                this.numPacketsNeeded_ = 1;
                this.nextLayout_   = TransmissionLayout.Conversation;
            }


            if (tc.EntryEnabled) Tr.Exit(tc, "Reset()");
	    }

        /// <summary>
        /// Clear the references held by this object in order to let 
        /// any owning objects be garbage collected when released
        /// </summary>
        public void Clear()
        {
            // Data and connection become null, so a Reset overload must run before the builder is
            // enumerated again.
            connection_ = null;
            conversation_ = null;
            data_ = null;
            currSendPacket_.ClearLayout();
        }

        /// <summary>
        /// Re-initialise the state of a SendRequestBuilder object so that it represents
        /// a send request for the creation of a new conversation.
        /// </summary>
        public void Reset( JFAPConnection         connection,
					        IByteBuffer[]          data,           
					        IoPriority             priority,
					        bool                   pooled,
					        bool                   exchange,
					   	    JFAPSegmentType        segmentType,
  							SendRequest            owningRequest)
	    {

            if (tc.EntryEnabled) Tr.Entry(tc, "Reset()");
            if (tc.DebugEnabled) Tr.Debug(tc, "Reset(): Parameters:");
            if (tc.DebugEnabled) Tr.Debug(tc, "connection = " + connection);
            if (tc.DebugEnabled) Tr.Debug(tc, "data = " + data);
            if (tc.DebugEnabled) Tr.Debug(tc, "priority = " + priority);
            if (tc.DebugEnabled) Tr.Debug(tc, "pooled = " + pooled);
            if (tc.DebugEnabled) Tr.Debug(tc, "exchange = " + exchange);
            if (tc.DebugEnabled) Tr.Debug(tc, "segmentType = " + segmentType);

            
            // A new conversation has no request number or conversation yet, so 0 and null are
            // recorded.
            this.SetFields(connection, data, priority, pooled, exchange,
                      segmentType, 0, null, owningRequest);

            // Conversation creation always uses the primary-only layout and is never segmented.
            nextLayout_ = TransmissionLayout.PrimaryOnly;


                // Calculate how many packets will be needed to send this message.
                int fullSegmentRequestSize = 
                    this.dataSize_ + 
                    PrimaryHeader.HeaderLength + ConversationHeader.HeaderLength;

                // The size check still counts the conversation header. A send that is too large
                // throws instead of being split.
                if (fullSegmentRequestSize > connection.MaxTransmissionSize)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Reset(): Size of primary transmission > max transmission size.");

                    throw new Exception();
                }
                else
                {
                    this.numPacketsNeeded_ = 1;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "Reset()");
	    }

        public int NumberOfPacketsNeeded
        {
            get
            {
                return this.numPacketsNeeded_;
            }
        }

        /// <summary>
        /// Builds the single packet used for a primary-only transmission
        /// </summary>
        /// <returns>Always TransmissionLayout.Unknown, as no further packets follow</returns>
        private TransmissionLayout BuildPrimarySegment()
        {
            // Build primary packet layout
            this.currSendPacket_.SetLayoutToPrimarySegment(dataSize_, priority_,
                                            flags_, segmentType_,
                                            data_, owningRequest_);
            // The primary packet carries the whole data array, so nothing remains.
            this.dataSizeRemaining_ = 0;            
            ++this.numPacketsBuilt_;

            return TransmissionLayout.Unknown;
        }

        private TransmissionLayout BuildConversationSegment(JFAPSegmentType segmentType)
        {
            // The data capacity of one packet is the limit minus the primary and conversation
            // headers.
            int  SEND_LIMIT = connection_.MaxTransmissionSize;
            int  numDataBytesRequired = SEND_LIMIT;
            numDataBytesRequired -= PrimaryHeader.HeaderLength;
            numDataBytesRequired -= ConversationHeader.HeaderLength;


            // Fast path for a send that fits in its first packet: the original array and full size
            // are used without copying. The numPacketsBuilt_ check keeps a final segment end off
            // this path, because that path would resend the whole array.
            if ((this.dataSizeRemaining_ <= numDataBytesRequired) && (this.numPacketsBuilt_ == 0))
            {
                this.currSendPacket_.SetLayoutToConversation(dataSize_, priority_,
                                                flags_, segmentType,
                                                data_, requestNumber_,
                                                conversation_, owningRequest_);                
                ++this.numPacketsBuilt_;
                return TransmissionLayout.Unknown;
            }

            // Fills the packet from the current buffer onward until either the data or this
            // packet's capacity runs out.
            int nextArrayIndex = nextBufToProcessIndex_;
            int actualSize = 0;
            ArrayList outgoingList = new ArrayList();
            while ((this.dataSizeRemaining_ > 0) && (numDataBytesRequired > 0))
            {
                // A buffer that fits whole is added by reference rather than copied.
                if (data_[nextArrayIndex].NumberRemaining <= numDataBytesRequired)
                {
                    // Add this buffer                    
                    outgoingList.Add(data_[nextArrayIndex]);
                    actualSize += data_[nextArrayIndex].NumberRemaining;
                    numDataBytesRequired -= data_[nextArrayIndex].NumberRemaining;
                    this.dataSizeRemaining_ -= data_[nextArrayIndex].NumberRemaining;
                    ++nextArrayIndex;
                    continue;                    
                }
                else
                {
                    // Want to only add part of this buffer                    
                    IByteBuffer part =ByteBufferFactory.Instance.Make(numDataBytesRequired);
                    actualSize += numDataBytesRequired;
                    part.Write(data_[nextArrayIndex]);
                    part.Rewind();
                    outgoingList.Add(part);
                    this.dataSizeRemaining_ -= part.NumberRemaining;
                    numDataBytesRequired = 0;
                }
            }
            // Saved so that the next packet of this send resumes from the same buffer.
            nextBufToProcessIndex_ = nextArrayIndex;

            ++this.numPacketsBuilt_;
            // segmentType is the send's own type for a plain conversation packet and SegmentMiddle
            // or SegmentEnd during segmentation.
            this.currSendPacket_.SetLayoutToConversation(actualSize, priority_,
                                            flags_, segmentType,
                                            (IByteBuffer[])(outgoingList.ToArray(typeof(IByteBuffer))), 
                                            this.requestNumber_,
            								this.conversation_, owningRequest_);            			



            // In the example, 98 bytes remain after the first middle; 98 plus 20 header bytes
            // exceeds 100, so another middle follows. The 18 left after that fit, so a segment end
            // follows.
            if (this.dataSizeRemaining_ > 0)
            {
                // We'll have parts left over, so we must need another packet.
                int totalDataLength = ConversationHeader.HeaderLength + 
                                PrimaryHeader.HeaderLength + this.dataSizeRemaining_;
                if (totalDataLength > SEND_LIMIT)
                {
                    return TransmissionLayout.SegmentMiddle;
                }
                else
                {
                    return TransmissionLayout.SegmentEnd;
                }
            }

            // No packets left

            return TransmissionLayout.Unknown;

        }


        private TransmissionLayout BuildStartSegment()
        {

            // The start packet also carries the segment start header, so it has less room for data
            // than later packets.
            int SEND_LIMIT = connection_.MaxTransmissionSize;
            int numDataBytesRequired = SEND_LIMIT;
            numDataBytesRequired -= PrimaryHeader.HeaderLength;
            numDataBytesRequired -= ConversationHeader.HeaderLength;
            numDataBytesRequired -= SegmentStartHeader.HeaderLength;
            


            // The segment start is always the first packet, so it reads from the first buffer.
            int nextArrayIndex = 0;
            int segActualSize = 0; 
            ArrayList outgoingList = new ArrayList();
            // Unlike the conversation loop, this loop does not test the remaining data. Reset
            // chooses segmentation only when the data exceeds the capacity of a later packet, so
            // there is always enough data to fill the smaller start packet.
            while (numDataBytesRequired > 0)
            {
                if (data_[nextArrayIndex].NumberRemaining <= numDataBytesRequired)
                {
                    // Add this buffer                    
                    outgoingList.Add(data_[nextArrayIndex]);
                    segActualSize += data_[nextArrayIndex].NumberRemaining;
                    numDataBytesRequired -= data_[nextArrayIndex].NumberRemaining;
                    this.dataSizeRemaining_ -= data_[nextArrayIndex].NumberRemaining;
                    ++nextArrayIndex;
                    continue;                    
                }
                else
                {
                    // Want to only add part of this buffer                    
                    IByteBuffer part =ByteBufferFactory.Instance.Make(numDataBytesRequired);
                    segActualSize += numDataBytesRequired;                    
                    part.Write(data_[nextArrayIndex]);
                    part.Rewind();
                    outgoingList.Add(part);
                    this.dataSizeRemaining_ -= part.NumberRemaining;
                    numDataBytesRequired = 0;
                }
            }
            this.nextBufToProcessIndex_ = nextArrayIndex;

            ++this.numPacketsBuilt_;

            // The total size of the send is passed along with this packet's own data size.
            this.currSendPacket_.SetLayoutToStartSegment(segActualSize,
                                            this.priority_,
                                            this.flags_, segmentType_,
                                            (IByteBuffer[])(outgoingList.ToArray(typeof(IByteBuffer))), 
                                            this.requestNumber_,
            								this.conversation_, 
            								this.dataSize_,
                                            owningRequest_);            			

            // A segment start is always followed by at least one more packet.
            int totalDataLength = ConversationHeader.HeaderLength + 
                            PrimaryHeader.HeaderLength + dataSizeRemaining_;
            // Same choice as at the end of BuildConversationSegment, based on the bytes left after
            // the start packet.
            if (totalDataLength > SEND_LIMIT)
            {
                return TransmissionLayout.SegmentMiddle;
            }
            else
            {
                return TransmissionLayout.SegmentEnd;
            }
        }



        /// <summary>
        /// This becomes true as soon as the MoveNext that builds the last packet returns, even
        /// though Current still holds that packet.
        /// </summary>
        public bool EnumerationComplete
        {
            get 
            {
                if (this.nextLayout_ != TransmissionLayout.Unknown)
                {
                    return false;
                }
                return true;
            }
        }
            


        #region IEnumerator Members

        /// <summary>
        /// Rewinding is not supported; a Reset overload reinitialises the builder for a new send.
        /// </summary>
        void System.Collections.IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws before the first MoveNext and after MoveNext has returned false.
        /// </summary>
        public object Current
        {
            get
            {
                if (this.validPacket_)
                {
                    return this.currSendPacket_;
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Each case builds one packet and stores the layout returned for the next call, so the
        /// sequence runs from the layout chosen by Reset until a builder returns Unknown.
        /// </summary>
        public bool MoveNext()
        {
            switch (this.nextLayout_)
            {
                case TransmissionLayout.PrimaryOnly:
                    this.nextLayout_ = BuildPrimarySegment();
                    this.validPacket_ = true;
                    return true;
                case TransmissionLayout.Conversation:
                    this.nextLayout_ = BuildConversationSegment(this.segmentType_);
                    this.validPacket_ = true;
                    return true;
                case TransmissionLayout.SegmentStart:
                    this.nextLayout_ = BuildStartSegment();
                    this.validPacket_ = true;
                    return true;
                case TransmissionLayout.SegmentMiddle:
                    this.nextLayout_ = BuildConversationSegment(JFAPSegmentType.SegmentMiddle);
                    this.validPacket_ = true;
                    return true;
                case TransmissionLayout.SegmentEnd:
                    this.nextLayout_ = BuildConversationSegment(JFAPSegmentType.SegmentEnd);
                    this.validPacket_ = true;
                    return true;
                // Enumeration is finished; Current becomes invalid.
                case TransmissionLayout.Unknown:
                    this.validPacket_ = false;
                    return false;
                default:
                    // Any other layout ends enumeration without building a packet.
                    this.nextLayout_ = TransmissionLayout.Unknown;
                    this.validPacket_ = false;
                    return false;
            }
        }

        #endregion
    }
}
