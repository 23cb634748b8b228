/*
 * Singleton schema manager for WMQI messaging. Its only active work is registering the WMQI
 * envelope schema with the JMF registry, which Init does and the static constructor triggers. The
 * link, handshake and schema-exchange overrides defined by the base manager only trace entry and
 * exit here: they send nothing, keep no state and ignore the connection and data they receive.
 * ReceiveHandshake answers with an empty byte array.
 */
using System.Collections;

using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.Schema;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.WMQI
{
	/// <summary>
	/// Manages schemas for the WMQ messaging
	/// </summary>
	internal sealed class SchemaManager : AbstractSchemaManager
	{
        /* ------------------------------------------------------------ */
        /*
        // trace component, a message bundle and the msg ids
        */

        private static readonly TraceComponent tc = Tr.Register(typeof(SchemaManager),
                                                                "XmsFormats",
                                                                "IBM.XMS.NLS.CWSIFMessages");

        /* ------------------------------------------------------------ */
        
        private static SchemaManager instance_ = new SchemaManager();

        /* ------------------------------------------------------------ */

        private static IDictionary destinations_ = new Hashtable();

        /* ------------------------------------------------------------ */

        private SchemaManager()
		{
		}

        /* ------------------------------------------------------------ */

        public static SchemaManager Instance
        {
            get
            {
                // The single instance comes from a static field initialiser, which runs before the
                // static constructor body below.
                return instance_;
            }
        }

        /* ------------------------------------------------------------ */

        static SchemaManager()
        {
            // Init is internal and can also be called directly. Such a call on an uninitialised
            // type first runs this constructor, so the registration body runs once here and again
            // for the call itself; each later call registers again.
            Init();
        }

        /* ------------------------------------------------------------ */

        internal static void Init()
	    {
		    try 
		    {                    
                // Only JMFSchemaIdException is handled here. Any other exception from Register
                // escapes Init, and when Init runs from the static constructor it surfaces as a
                // TypeInitializationException on first use of the type.
                JMFRegistryFactory.Instance.Register(WmqiEnvelopAccess.schema);
			}
			catch (JMFSchemaIdException e)
			{
                // The schema-ID failure is recorded through FFDC and not rethrown. Init therefore
                // returns normally, and callers cannot tell whether registration succeeded.
                FFDCFilter.ProcessException(e,
                                            "IBM.XMS.Formats.MFP.SchemaManager.Init",
                                            "XMS_MFP_36");
			}
		}

        /* ------------------------------------------------------------ */

        internal override void OpenLink(ICommsConnection connection)
		{
            // Opening a link needs no schema work for WMQI, so only tracing happens.
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "OpenLink()");
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "OpenLink()");
            }
		}
		
        /* ------------------------------------------------------------ */
        
		internal override void CloseLink(ICommsConnection connection)
		{
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CloseLink()");
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "CloseLink()");
            }
        }

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Pass in a list of schemas, which the client wants to send to the other 
        /// end of the connection.  This method does nothing for WMQI.
        /// </summary>
        /// <param name="schemas">a collection of schemas</param>
        internal override void SendSchemas(ICommsConnection connection, JMFSchema[] schemas)
        {
            // The schemas argument is never read, so none are sent from this end.
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SendSchemas()");
            }


            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "SendSchemas()");
            }
        }

        /* ------------------------------------------------------------ */

		internal override byte [] ReceiveHandshake(ICommsConnection connection, byte [] data)
		{
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ReceiveHandshake()");
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ReceiveHandshake()");
            }
            // Returns a fresh empty array rather than null, so callers can test Length without a
            // null check.
            return new byte[0];
		}
     
        /* ------------------------------------------------------------ */

		internal override void ReceiveSchemas(ICommsConnection connection, byte[] data)
		{
            // The received data is neither parsed nor stored, so any schemas it holds are dropped.
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ReceiveSchemas()");
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ReceiveSchemas()");
            }            
		}
        
        /* ------------------------------------------------------------ */
	}
}
