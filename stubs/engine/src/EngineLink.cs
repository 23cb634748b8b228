// Stand-in for the messaging engine (a server that can't be had): the engine's end of one
// physical link (one accepted socket, shared by every conversation a client process opens to
// this engine). IBM.XMS.Formats.MFP's schema manager keeps the schemas each link knows under UniqueLinkObject.
using System;
using System.Collections.Generic;
using IBM.XMS.Core;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Engine
{
    internal sealed class EngineLink : ICommsConnection
    {
        private readonly object jfapConnection_;
        private readonly string info_;
        private IConversation first_;
        private EngineConnection schemaConnection_;

        /// <summary>The connections (conversations) the client process opened on this link.</summary>
        public readonly List<EngineConnection> Connections = new List<EngineConnection>();

        /// <summary>Product major version the client gave in the JFAP handshake.</summary>
        public int MajorVersion = 6;

        public EngineLink(object jfapConnection, int number)
        {
            jfapConnection_ = jfapConnection;
            info_ = "engine link " + number;
        }

        /// <summary>The JFAPServerConnection this link runs on (closed when the engine stops).</summary>
        public object JfapConnection
        {
            get { return jfapConnection_; }
        }

        /// <summary>The first conversation on the link.</summary>
        public IConversation FirstConversation
        {
            get { return first_; }
            set { if (first_ == null) first_ = value; }
        }

        /// <summary>The connection a message is being encoded for; schemas it needs go on it.</summary>
        public EngineConnection SchemaConnection
        {
            set { schemaConnection_ = value; }
        }

        public object UniqueLinkObject
        {
            get { return this; }
        }

        public string ConnectionInfo
        {
            get { return info_; }
        }

        public object MetaData
        {
            get { return first_ != null ? first_.MetaData : null; }
        }

        /// <summary>
        /// Pushes schema definitions the client does not know, ahead of the message that uses them
        /// (the client's ProxyReceiveListener registers them from SendSchemaNoReply).
        /// </summary>
        public void SendMFPSchema(byte[] data)
        {
            schemaConnection_.Send(JFAPSegmentType.SendSchemaNoReply, 0, IoPriority.MsgHighest,
                                   ByteBufferFactory.Instance.Make(data));
        }

        // The exchanges below are started by a client; the engine only answers them.
        public byte[] TrmHandshakeExchange(byte[] data)
        {
            throw new NotSupportedException("TrmHandshakeExchange is started by a client");
        }

        public byte[] MfpHandshakeExchange(byte[] data)
        {
            throw new NotSupportedException("MfpHandshakeExchange is started by a client");
        }

        public byte[] RequestMFPSchemata(byte[] data)
        {
            throw new NotSupportedException("RequestMFPSchemata is started by a client");
        }
    }
}
