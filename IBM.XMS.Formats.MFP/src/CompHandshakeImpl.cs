/*
 * Adapts the ICompHandshake callbacks to one AbstractSchemaManager, chosen in the constructor from
 * the connection type. Handshake start, handshake data and schema data calls forward to that
 * manager. Any exception they raise becomes an FFDC record plus a failure value (false or null),
 * so the caller gets a result instead of the exception.
 */
using System;
using IBM.XMS.Core;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Util;

using MfpTr = IBM.XMS.Util.Tr;
using MfpFFDCFilter = IBM.XMS.Util.FFDCFilter;


namespace IBM.XMS.Formats.MFP
{
    /// <summary>
    /// Schema Distribution protocol Delegate implementation.
    /// </summary>
    sealed internal class CompHandshakeImpl : ICompHandshake
    {

        private static readonly TraceComponent tc = MfpTr.Register(typeof(CompHandshakeImpl), MFPTraceConstants.MSG_GROUP, MFPTraceConstants.MSG_BUNDLE);

        /// <summary>
        /// Set only in the constructor, so every later call goes through this one manager. For a
        /// connection type that GetSchemaManager cannot map, the constructor throws
        /// NotImplementedException.
        /// </summary>
        private AbstractSchemaManager schemaManager;

        public CompHandshakeImpl(ConnectionType connType)
        {
            schemaManager = AbstractSchemaManager.GetSchemaManager(connType);
        }

        public bool CompData(ICommsConnection connection, int productVersion, byte[] data)
        {
            try
            {
                schemaManager.ReceiveSchemas(connection, data);
                return true;
            }
            catch (Exception e1)
            {
                // Each catch block passes its own probe id, so the FFDC record shows which of the
                // three forwarding calls failed.
                MfpFFDCFilter.ProcessException(e1,
                    "IBM.XMS.Formats.MFP.CompHandshakeImpl.CompData",
                    MFPProbeIds.CompHandshakeImpl_CompData_1,
                    this);
                return false;
            }
        }

        public bool CompStartHandshake(ICommsConnection connection, int productVersion)
        {
            try
            {
                schemaManager.OpenLink(connection);
                return true;
            }
            catch (Exception e1)
            {
                MfpFFDCFilter.ProcessException(e1,
                    "IBM.XMS.Formats.MFP.CompHandshakeImpl.CompStartHandshake",
                    MFPProbeIds.CompHandshakeImpl_CompStartHandshake_1,
                    this);
                return false;
            }
        }

        public void CompClose(ICommsConnection connection)
        {
            // Unlike the other calls this one has no catch, so an exception from CloseLink reaches
            // the caller.
            schemaManager.CloseLink(connection);
        }

        public byte[] CompHandshakeData(ICommsConnection connection, int productVersion, byte[] data)
        {
            try
            {
                return schemaManager.ReceiveHandshake(connection, data);
            }
            catch (Exception e1)
            {
                MfpFFDCFilter.ProcessException(e1,
                    "IBM.XMS.Formats.MFP.CompHandshakeImpl.CompHandshakeData",
                    MFPProbeIds.CompHandshakeImpl_CompHandshakeData_1,
                    this);
                return null;
            }
        }

        /// <summary>
        /// The request bytes pass unchanged as encoded schema ids. With the base-class
        /// GetEncodedSchemataByEncodedIDs the reply is null, and nothing here catches an exception
        /// from the manager.
        /// </summary>
        public byte[] CompRequest(ICommsConnection conn, int productVersion, int packetId, byte[] data)
        {
            // The CompHandshake Delegate client requesting Schema information
            // to be returned.
            return schemaManager.GetEncodedSchemataByEncodedIDs(data);
        }

    }
}
