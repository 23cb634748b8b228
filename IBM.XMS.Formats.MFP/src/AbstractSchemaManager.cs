/*
 * Defines what a schema manager does for one connection type (open and close a link, answer
 * handshake bytes, receive and send schemas) and picks the concrete manager at run time by mapping
 * sib or wmqi to a class name, loading that class by reflection and reading its static Instance
 * property.
 */
using IBM.XMS.Core;
using IBM.XMS.Formats.JMF;
using System;

namespace IBM.XMS.Formats.MFP
{
    internal abstract class AbstractSchemaManager
    {
        internal abstract void OpenLink(ICommsConnection connection);

        internal abstract void CloseLink(ICommsConnection connection);

        internal abstract byte[] ReceiveHandshake(ICommsConnection connection, byte[] data);

        internal abstract void ReceiveSchemas(ICommsConnection connection, byte[] data);

        internal abstract void SendSchemas(ICommsConnection connection, JMFSchema[] schemas);

        /// <summary>
        /// Default for managers with no schema lookup: the reply is null, and
        /// CompHandshakeImpl.CompRequest hands it straight back.
        /// </summary>
        internal virtual byte[] GetEncodedSchemataByEncodedIDs(byte[] encodedSchemaIDs)
        {
            return null;
        }

        internal static AbstractSchemaManager GetSchemaManager(ConnectionType connType)
        {
            Type type = null;
            if (connType == ConnectionType.sib)
            {
                type = Type.GetType("IBM.XMS.Formats.MFP.SIB.SchemaManager");
            }
            else if (connType == ConnectionType.wmqi)
            {
                type = Type.GetType("IBM.XMS.Formats.MFP.WMQI.SchemaManager");
            }
            // Reached for any other connection type, or when Type.GetType cannot resolve the class
            // name.
            if (type == null)
            {
                throw new NotImplementedException("ConnectionType: " + connType);
            }
            var p = type.GetProperty("Instance");
            var m = p.GetGetMethod();
            // The resolved class must expose a public static Instance property whose value casts
            // to AbstractSchemaManager; the null target passed to Invoke works only for a static
            // getter.
            return (AbstractSchemaManager)m.Invoke(null, new object[] { });
        }
    }
}
