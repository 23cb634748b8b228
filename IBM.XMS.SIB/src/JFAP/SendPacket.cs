/*
 * Holds the header state for one outgoing JFAP packet and turns it, together with the caller's
 * data buffers, into the buffer array passed to IConnection.Send. One of the SetLayoutTo methods
 * must be called first. Each records the payload length, priority, flags and data in the headers
 * and picks a TransmissionLayout; the richer layouts call the simpler ones and then overwrite
 * layout_. Send takes the next number from the PacketNumberGenerator, writes the chosen headers
 * into a fresh header buffer and passes the owning request as the completion state. ClearLayout
 * drops the per-request references so the object can be reused, while the header objects are kept.
 */
using System;
using System.Net.Sockets;
using IBM.XMS;
using IBM.XMS.Comms;
using IBM.XMS.Util;
using IBM.XMS.SIB;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.SIB.JFAP.Packets;

namespace IBM.XMS.SIB.JFAP
{
    internal class SendPacket
    {
        /// <summary>
        /// Sized for all three headers together; BuildPacket replaces it for each packet, and the
        /// Build methods write into it from position 0.
        /// </summary>
        private IByteBuffer headerBuffer_;
        private TransmissionLayout layout_;
        private PrimaryHeader primaryHeader_;
        /// <summary>
        /// Created by the first conversation layout and then reused, with new values, by later
        /// layouts.
        /// </summary>
        private ConversationHeader conversationHeader_;
        /// <summary>
        /// Created by the first segment-start layout and then reused, with new values, by later
        /// ones.
        /// </summary>
        private SegmentStartHeader segmentStartHeader_;
        private SendRequest owningRequest_ = null; // set this to null when pooled
        private IConversation conversation_ = null;    // SendPacket
        /// <summary>
        /// Payload buffers that follow the header buffer in the sent array; null gives a
        /// header-only packet.
        /// </summary>
        private IByteBuffer[] data_ = null;

        public SendPacket()
        {
            primaryHeader_ = new PrimaryHeader();
            headerBuffer_ = ByteBufferFactory.Instance.Make(PrimaryHeader.HeaderLength + ConversationHeader.HeaderLength + SegmentStartHeader.HeaderLength);            
        }

        /// <summary>
        /// Writes the primary header and returns an array holding the header buffer followed by
        /// each data buffer; for example, two data buffers give an array of three. When
        /// setHeaderBufferLimit is false, the caller has already set the position and limit and
        /// will rewind afterwards, so the outer builders can keep writing their headers into the
        /// same buffer.
        /// </summary>
        private IByteBuffer[] BuildPrimaryPacket(byte packetNumber, bool setHeaderBufferLimit)
        {
            primaryHeader_.PacketNumber = packetNumber;

            if (setHeaderBufferLimit == true)
            {
                headerBuffer_.Position = 0;
                headerBuffer_.Limit = PrimaryHeader.HeaderLength;
            }
            
            IByteBuffer[] buffers;

            if (data_ != null)
            {
                buffers = new IByteBuffer[data_.Length + 1];
            }
            else
            {
                buffers = new IByteBuffer[1];
            }

            // The primary header has to be written first, because the outer builders write their
            // own headers into this buffer after this call returns.
            primaryHeader_.Write(headerBuffer_);
                        
            buffers[0] = headerBuffer_;
            
            for (int i = 1; i < buffers.Length; i++)
            {
                buffers[i] = data_[i-1];
            }

            if (setHeaderBufferLimit == true)
            {
                // Rewound so the buffer is read from its start when it is sent.
                headerBuffer_.Rewind();
            }

            return buffers;
        }

        /// <summary>
        /// Writes the primary header and then the conversation header; the limit here covers
        /// exactly those two headers.
        /// </summary>
        private IByteBuffer[] BuildConversationPacket(byte packetNumber, bool setHeaderBufferLimit)
        {
            if (setHeaderBufferLimit == true)
            {
                headerBuffer_.Position = 0;
                headerBuffer_.Limit = PrimaryHeader.HeaderLength + ConversationHeader.HeaderLength;
            }

            // Passing false keeps this method's position and limit, instead of narrowing the limit
            // to the primary header alone.
            IByteBuffer[] buffers = BuildPrimaryPacket(packetNumber, false);

            conversationHeader_.Write(headerBuffer_);

            if (setHeaderBufferLimit == true)
            {
                headerBuffer_.Rewind();
            }
            
            return buffers;
        }

        /// <summary>
        /// As the outermost builder, it always sets and rewinds the buffer itself. The primary,
        /// conversation and segment-start headers are written in that order.
        /// </summary>
        private IByteBuffer[] BuildSegmentStartPacket(byte packetNumber)
        {
            headerBuffer_.Position = 0;
            headerBuffer_.Limit = PrimaryHeader.HeaderLength + ConversationHeader.HeaderLength + SegmentStartHeader.HeaderLength;

            IByteBuffer[] buffers = BuildConversationPacket(packetNumber, false);

            segmentStartHeader_.Write(headerBuffer_);
            
            headerBuffer_.Rewind();

            return buffers;
        }

        /// <summary>
        /// A packet number is taken on every call, even when no layout matches. The method returns
        /// null when layout_ is Unknown, for example after ClearLayout.
        /// </summary>
        private IByteBuffer[] BuildPacket(PacketNumberGenerator packetNumGen)
        {
            byte packetNumber = packetNumGen.Next();

            // Each packet gets its own header buffer: the send of the previous packet of the same
            // request completes on another thread, and that completion still moves the position
            // of the header buffer it was given.
            headerBuffer_ = ByteBufferFactory.Instance.Make(PrimaryHeader.HeaderLength + ConversationHeader.HeaderLength + SegmentStartHeader.HeaderLength);
            
            switch (layout_)
            {
                case TransmissionLayout.PrimaryOnly:
                    return BuildPrimaryPacket(packetNumber, true);
                case TransmissionLayout.Conversation:
                    return BuildConversationPacket(packetNumber, true);
                case TransmissionLayout.SegmentStart:
                    return BuildSegmentStartPacket(packetNumber);
                // Middle and end segments carry no segment-start header, so they use the
                // conversation build.
                case TransmissionLayout.SegmentMiddle:
                    return BuildConversationPacket(packetNumber, true);
                case TransmissionLayout.SegmentEnd:
                    return BuildConversationPacket(packetNumber, true);
            }

            return null;            
        }

        /// <summary>
        /// The header objects are kept for reuse; only the layout and the request-specific
        /// references are dropped.
        /// </summary>
        public void ClearLayout()
        {
            layout_ = TransmissionLayout.Unknown;
            owningRequest_ = null;
            data_ = null;
            conversation_ = null;
        }

        /// <summary>
        /// Every other SetLayoutTo method goes through this one, so the null check on owningRequest
        /// applies to all layouts.
        /// </summary>
        public void SetLayoutToPrimarySegment(int payloadLength, IoPriority priority, PrimaryHeader.FlagSet flags, JFAPSegmentType segmentType, IByteBuffer[] data, SendRequest owningRequest)
        {
            owningRequest_ = owningRequest;

            if (owningRequest_ == null)
            {
                throw new ArgumentNullException("owningRequest");
            }

            primaryHeader_.SegmentType = segmentType;
            primaryHeader_.PayloadLength = payloadLength;
            primaryHeader_.Priority = priority;
            primaryHeader_.Flags = flags;
            data_ = data;
            layout_ = TransmissionLayout.PrimaryOnly;
        }

        public void SetLayoutToConversation(int payloadLength, IoPriority priority, PrimaryHeader.FlagSet flags, JFAPSegmentType segmentType, IByteBuffer[] data, ushort requestNumber, IConversation conversation, SendRequest owningRequest)
        {
            // The primary header's payload length includes the conversation header; for example, a
            // payload of 100 becomes 100 + ConversationHeader.HeaderLength.
            SetLayoutToPrimarySegment(payloadLength + ConversationHeader.HeaderLength, priority, flags, segmentType, data, owningRequest);
            conversation_ = conversation;

            if (conversationHeader_ != null)
            {
                // The cast to ushort keeps only the low 16 bits of the conversation id.
                conversationHeader_.Id = (ushort)conversation.Id;
                conversationHeader_.RequestNumber = requestNumber;
            }
            else
            {
                conversationHeader_ = new ConversationHeader((ushort)conversation.Id, requestNumber);
            }

            // Set after the call above, which leaves layout_ at PrimaryOnly.
            layout_ = TransmissionLayout.Conversation;
        }

        public void SetLayoutToStartSegment(int payloadLength, IoPriority priority, PrimaryHeader.FlagSet flags, JFAPSegmentType segmentType, IByteBuffer[] data, ushort requestNumber, IConversation conversation, int totalLength, SendRequest owningRequest)
        {
            // The primary header gets SegmentStart as its segment type and a length of payload +
            // SegmentStartHeader.HeaderLength + ConversationHeader.HeaderLength. The caller's
            // segmentType is carried in the segment-start header instead.
            SetLayoutToConversation(payloadLength + SegmentStartHeader.HeaderLength, priority, flags, JFAPSegmentType.SegmentStart, data, requestNumber, conversation, owningRequest);

            if (segmentStartHeader_ != null)
            {
                segmentStartHeader_.SegmentType = segmentType;
                segmentStartHeader_.TotalLength = totalLength;
            }
            else
            {
                segmentStartHeader_ = new SegmentStartHeader((long)totalLength, segmentType);
            }

            layout_ = TransmissionLayout.SegmentStart;
        }

        public void SetLayoutToMiddleSegment(int payloadLength, IoPriority priority, PrimaryHeader.FlagSet flags, IByteBuffer[] data, ushort requestNumber, IConversation conversation, int totalLength, SendRequest owningRequest)
        {
            // Middle and end segments are built with the conversation layout only. Their payload
            // length does not add SegmentStartHeader.HeaderLength.
            SetLayoutToConversation(payloadLength, priority, flags, JFAPSegmentType.SegmentMiddle, data, requestNumber, conversation, owningRequest);
            layout_ = TransmissionLayout.SegmentMiddle;
        }

        public void SetLayoutToEndSegment(int payloadLength, IoPriority priority, PrimaryHeader.FlagSet flags, IByteBuffer[] data, ushort requestNumber, IConversation conversation, int totalLength, SendRequest owningRequest)
        {
            SetLayoutToConversation(payloadLength, priority, flags, JFAPSegmentType.SegmentEnd, data, requestNumber, conversation, owningRequest);
            layout_ = TransmissionLayout.SegmentEnd;
        }
        
        /// <summary>
        /// The owning request is passed as the I/O state together with its static completion
        /// handler, so that request counts the completion of each of its packets. A SetLayoutTo
        /// method must have been called since the last ClearLayout.
        /// </summary>
        public void Send(IConnection connection, PacketNumberGenerator packetNumberGenerator) // SendPacket
        {
            connection.Send(BuildPacket(packetNumberGenerator), owningRequest_, owningRequest_.AsyncIoCompleteHandler);
        }

        public bool Terminate
        {
            // Note: the owning request will be null if this is a pooled SendPacket
            get {return ((owningRequest_ != null) ? owningRequest_.Terminate : false);}
        }

    }
}
