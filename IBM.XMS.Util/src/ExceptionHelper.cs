using System;
using System.Reflection;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Builds an exception of a given type whose text is the NLS message of a key. API exceptions
    /// (XMSException and its subclasses) get the key as their error code and the caught exception
    /// as their LinkedException; other exception types get the caught exception as their inner
    /// exception where they have a (string, Exception) constructor.
    /// </summary>
    public sealed class ExceptionHelper
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(ExceptionHelper), "XmsUtil", null);

        private ExceptionHelper()
        {
        }

        public static Exception Create(Type classType,
            string messageName,
            Object[] messageParams,
            NLSHelper nlsHelper)
        {
            return Create(classType, messageName, messageParams, nlsHelper, null, null, null);
        }

        public static Exception Create(Type classType,
            string messageName,
            Object[] messageParams,
            NLSHelper nlsHelper,
            Object caller)
        {
            return Create(classType, messageName, messageParams, nlsHelper, caller, null, null);
        }

        /// <summary>
        /// Formats the message of messageName with messageParams through nlsHelper and creates an
        /// exception of classType with it. Where a probe id is given, the caught exception (or the
        /// new exception when nothing was caught) is also written as an FFDC record.
        /// </summary>
        public static Exception Create(Type classType,
            string messageName,
            Object[] messageParams,
            NLSHelper nlsHelper,
            Object caller,
            Exception caughtException,
            string probeId)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Create(Type,String,Object[],NLSHelper,Object,Exception,String)",
                    classType, messageName, messageParams, nlsHelper, caller, caughtException, probeId);
            }

            Exception result = null;
            try
            {
                string message;
                try
                {
                    message = (nlsHelper != null) ? nlsHelper.FormatResString(messageName, messageParams) : messageName;
                }
                catch (Exception fmtEx)
                {
                    // The text could not be formatted: the key is used as the message.
                    FFDCFilter.ProcessException(fmtEx, "IBM.XMS.Util.ExceptionHelper.Create", UtilProbeIds.ExceptionHelper_Create_1, caller);
                    message = messageName;
                }

                try
                {
                    result = Construct(classType, message, messageName, caughtException);
                }
                catch (Exception ctorEx)
                {
                    // The requested type cannot be built with a message: an XMSException carries it.
                    FFDCFilter.ProcessException(ctorEx, "IBM.XMS.Util.ExceptionHelper.Create", UtilProbeIds.ExceptionHelper_Create_2, caller);
                    XMSException xmse = new XMSException(message, messageName);
                    xmse.LinkedException = caughtException;
                    result = xmse;
                }

                if (probeId != null)
                {
                    FFDCFilter.ProcessException(caughtException != null ? caughtException : result,
                        (caller != null ? caller.GetType().FullName : "IBM.XMS.Util.ExceptionHelper") + ".Create",
                        probeId, caller);
                }
                return result;
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "Create(Type,String,Object[],NLSHelper,Object,Exception,String)", result);
                }
            }
        }

        private static Exception Construct(Type classType, string message, string messageName, Exception caughtException)
        {
            if (typeof(XMSException).IsAssignableFrom(classType))
            {
                ConstructorInfo withCode = classType.GetConstructor(new Type[] { typeof(string), typeof(string) });
                XMSException xmse = (withCode != null)
                    ? (XMSException)withCode.Invoke(new Object[] { message, messageName })
                    : (XMSException)Activator.CreateInstance(classType, new Object[] { message });
                xmse.LinkedException = caughtException;
                return xmse;
            }

            // (string, Exception) takes the message first for every framework exception, also for
            // the argument exceptions whose single string constructor takes a parameter name.
            ConstructorInfo withInner = classType.GetConstructor(new Type[] { typeof(string), typeof(Exception) });
            if (withInner != null)
            {
                return (Exception)withInner.Invoke(new Object[] { message, caughtException });
            }
            return (Exception)Activator.CreateInstance(classType, new Object[] { message });
        }
    }
}
