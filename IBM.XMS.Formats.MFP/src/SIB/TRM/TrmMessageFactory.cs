/*
 * Abstract factory for TRM first-contact messages. Its single concrete implementation is found by
 * type name and created once, in the static constructor, before any static member is used. Callers
 * reach it through Instance and use its abstract methods either to build a new outbound message or
 * to wrap received bytes. If finding or creating the implementation fails, the exception is kept
 * and thrown from every later Instance access, so a null factory is never handed out.
 */
using System;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.Schema;

namespace IBM.XMS.Formats.MFP.SIB.TRM
{
    /// <summary>
    /// Provides a means of creating TRM messages.  This class
    /// is abstract, with the concrete implementation resolved
    /// when the runtime environment is initialized.
    /// </summary>
    public abstract class TrmMessageFactory
    {
        /* ------------------------------------------------------------ */
        /*
        // trace comp
        */
        private static readonly TraceComponent tc = Tr.Register(typeof(TrmMessageFactory),
                                                                "XmsFormats",
                                                                "IBM.XMS.NLS.CWSIFMessages");

        /* ------------------------------------------------------------ */

        private static TrmMessageFactory instance_ = null;
        /// <summary>
        /// Set only when instance_ stayed null, so after type initialisation exactly one of these
        /// two fields is non-null.
        /// </summary>
        private static Exception createException_ = null;

        /* ------------------------------------------------------------ */

        static TrmMessageFactory()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "static TrmMessageFactory");
            }

            try
            {
                // Type.GetType with a namespace-qualified name and no assembly name searches only
                // the calling assembly and the core library, and returns null rather than throwing
                // when the type is absent. Activator.CreateInstance then throws on the null, and
                // the catch below records that exception.
                Type concreteFactoryClass =
                    Type.GetType("IBM.XMS.Formats.MFP.SIB.TrmMessageFactoryImpl");
                instance_ = (TrmMessageFactory)Activator.CreateInstance(concreteFactoryClass);
            }
            catch (Exception e)
            {
                FFDCFilter.ProcessException(e,
                       "IBM.XMS.Formats.MFP.TrmMessageFactory.TrmMessageFactory",
                       "XMS_MFP_4");
                Tr.Error(tc, "UNABLE_TO_CREATE_TRMFACTORY_CWSIF0021", e);
                createException_ = e;
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "static TrmMessageFactory");
            }

        } // static TrmMessageFactory()

        /* ------------------------------------------------------------ */
        /// <summary>
        /// Provides access to the concrete message factory instance
        /// </summary>

        public static TrmMessageFactory Instance
        {
            get
            {
                if (null != instance_)
                {
                    return instance_;
                }
                else
                {
                    // The same stored exception object is thrown on each access, so every caller
                    // sees the original cause, but its stack trace is replaced by this throw site.
                    throw createException_;
                }
            }
        }


        /* ------------------------------------------------------------ */

        protected TrmMessageFactory()
        {

        } // ctor()

        /* ------------------------------------------------------------ */
        /* ------------------------------------------------------------ */
        /* ------------------------------------------------------------ */
        /* ------------------------------------------------------------ */
        /* ------------------------------------------------------------ */

        public abstract ITrmClientBootstrapRequest CreateNewTrmClientBootstrapRequest();
        public abstract ITrmClientBootstrapReply CreateNewTrmClientBootstrapReply();

        /// <summary>
        /// Two attach request shapes exist. The shown implementations keep their fields at
        /// different schema positions, 18 to 23 for the first and 24 to 28 for the second, and only
        /// the second carries a required bus name and an ME UUID.
        /// </summary>
        public abstract ITrmClientAttachRequest CreateNewTrmClientAttachRequest();
        public abstract ITrmClientAttachRequest2 CreateNewTrmClientAttachRequest2();
        public abstract ITrmClientAttachReply CreateNewTrmClientAttachReply();


        /* ------------------------------------------------------------ */

        public abstract ITrmFirstContactMessage CreateInboundTrmFirstContactMessage(byte[] rawMessage,
                                                                                    int offset,
                                                                                    int length);

    }
}
