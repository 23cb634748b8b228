/*
 * Concrete TRM factory that the abstract factory creates by name at type initialisation. Each
 * Create method calls a message class's parameterless constructor, which builds a fresh message
 * object from the first-contact schema and writes the message type into field 0. A
 * MessageDecodeFailedException raised there is traced and rewrapped as
 * MessageCreateFailedException, while other exceptions pass through unchanged. The inbound method
 * decodes bytes into a generic first-contact message; the caller then reads MessageType and calls
 * the matching MakeInbound method, which wraps the same underlying message object instead of
 * decoding again.
 */
using System;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Formats.MFP.SIB.TRM;

namespace IBM.XMS.Formats.MFP.SIB
{
    /// <summary>
    /// Provides a concrete factory for TRM messages, which is loaded at 
    /// runtime by the abstract factory.
    /// </summary>
    internal sealed class TrmMessageFactoryImpl : IBM.XMS.Formats.MFP.SIB.TRM.TrmMessageFactory
    {
        /* ------------------------------------------------------------ */
        /*
        // trace comp
        */

        private static readonly TraceComponent tc = Tr.Register(typeof(TrmMessageFactoryImpl),
                                                                "XmsFormats",
                                                                "IBM.XMS.NLS.CWSIFMessages");
        /* ------------------------------------------------------------ */
        /// <summary>
        /// Creates a new ITrmClientBootstrapRequest
        /// </summary>

        public override ITrmClientBootstrapRequest CreateNewTrmClientBootstrapRequest()
        {
            // Entry and exit are traced only when entry tracing is enabled. The exit call sits in
            // finally, so it is logged on both the return path and the throw path.
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CreateNewTrmClientBootstrapRequest");
            }

            try
            {

                // The first construction of any first-contact message runs that base type's static
                // constructor. It initialises schemas and registers the first-contact schema,
                // logging and absorbing any failure there instead of throwing it to this call.
                return new TrmClientBootstrapRequestImpl();

            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "TrmClientBootstrapRequestImpl(): Exception caught " +
                             e.ToString());
                }
                // Callers of this method see MessageCreateFailedException for this case, not the
                // decode exception type. The debug trace above is written only when debug tracing
                // is on.
                throw new MessageCreateFailedException(e);
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "CreateNewTrmClientBootstrapRequest");
                }

            }

        }  // CreateNewTrmClientBootstrapRequest()

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Creates a new ITrmClientBootstrapReply
        /// </summary>

        public override ITrmClientBootstrapReply CreateNewTrmClientBootstrapReply()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CreateNewTrmClientBootstrapReply");
            }

            try
            {

                // Besides setting the type, the reply constructor stores an empty failure-reason
                // list. A reply built here therefore already has field 13 populated even if the
                // caller sets nothing.
                return new TrmClientBootstrapReplyImpl();

            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "TrmClientBootstrapReplyImpl(): Exception caught " +
                             e.ToString());
                }
                throw new MessageCreateFailedException(e);
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "CreateNewTrmClientBootstrapReply");
                }

            }

        } // CreateNewTrmClientBootstrapReply()

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Create a TrmClientAttachRequest.
        /// </summary>
        /// <returns>Returns a TrmClientAttachRequest</returns>
        public override ITrmClientAttachRequest CreateNewTrmClientAttachRequest()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CreateNewTrmClientAttachRequest");
            }

            try
            {

                // This message keeps bus name, credential type, user, password, ME name and subnet
                // name in fields 18 to 23.
                return new TrmClientAttachRequestImpl();

            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "TrmClientClientAttachRequestImpl(): Exception caught " +
                             e.ToString());
                }
                throw new MessageCreateFailedException(e);
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "CreateNewTrmClientAttachRequest");
                }

            }

        } // CreateNewTrmClientAttachRequest()

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Create a TrmClientAttachRequest2.
        /// </summary>
        /// <returns>Returns a TrmClientAttachRequest2</returns>
        public override ITrmClientAttachRequest2 CreateNewTrmClientAttachRequest2()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CreateNewTrmClientAttachRequest2");
            }

            try
            {

                // Request2 keeps its fields at 24 to 28 and stores the ME UUID as a byte array,
                // which is rebuilt into an SIBUuid8 on read.
                return new TrmClientAttachRequest2Impl();

            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "TrmClientClientAttachRequest2Impl(): Exception caught " +
                             e.ToString());
                }
                throw new MessageCreateFailedException(e);
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "CreateNewTrmClientAttachRequest2");
                }

            }

        } // CreateNewTrmClientAttachRequest2()

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Creates a TrmClientAttachReply message
        /// </summary>
        /// <returns>Returns a TrmClientAttachReply</returns>
        public override ITrmClientAttachReply CreateNewTrmClientAttachReply()
        {

            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CreateNewTrmClientAttachReply");
            }

            try
            {

                // Like the bootstrap reply, this constructor stores an empty failure-reason list
                // in field 30; the return code lives in field 29.
                return new TrmClientAttachReplyImpl();
            }
            catch (MessageDecodeFailedException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "TrmClientClientAttachReplyImpl(): Exception caught " +
                             e.ToString());
                }
                throw new MessageCreateFailedException(e);
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "CreateNewTrmClientAttachReply");
                }
            }
        } // CreateNewTrmClientAttachReply()

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Create an ITrmFirstContactMessage from a byte array and a starting offset
        /// and length within the byte array.  The caller should be prepared to use the 
        /// MessageType property of the returned message and to make the
        /// correct kind of message from it.
        /// </summary>
        /// <param name="rawMessage">a byte array containing the message</param>
        /// <param name="offset">the position in rawMessage to start at</param>
        /// <param name="length">the number of bytes to consider</param>
        /// <returns>
        ///  returns an ITrmFirstContactMessage.
        /// </returns>
        public override ITrmFirstContactMessage CreateInboundTrmFirstContactMessage(byte[] rawMessage, int offset, int length)
        {

            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CreateInboundTrmFirstContactMessage");
            }
            try
            {

                // The message object decodes length bytes of rawMessage, starting at offset,
                // against the first-contact schema. Outbound messages use the same schema, so any
                // of the five message kinds can be read here.
                JsMsgObject jmo = new JsMsgObject(TrmFirstContactAccess.schema,
                                                  rawMessage,
                                                  offset,
                                                  length);



                // Pick the MakeInbound method that matches MessageType. Those methods wrap the
                // same message object without checking its type, and each reads its own field
                // numbers.
                return new TrmFirstContactMessageImpl(jmo);

            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateInboundTrmFirstContactMessage(): Exception caught " +
                             e.ToString());
                }
                // Every failure, from decoding or otherwise, leaves as the same exception object
                // after debug tracing. Unlike the Create methods, nothing is rewrapped here.
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "CreateInboundTrmFirstContactMessage");
                }
            }

        } // CreateInboundTrmFirstContactMessage()

        /* ------------------------------------------------------------ */
    }
}
