/*
 * Builds localized exceptions through the XMS utility ExceptionHelper, taking message text from
 * the supplied TraceHelper's NLS helper, and then stamps error codes into the new exception's
 * Data. The Create overloads differ only in whether a caught exception and a probe ID are
 * forwarded. AddExceptionData takes a WCF code from the end of the message name, then walks the
 * chain below the new exception for the first XMS error code and the first MQ reason and
 * completion codes, and copies them onto the returned root.
 */
namespace IBM.XMS.WCF
{
    using System;
    using System.Collections.Generic;

    using IBM.XMS;
    using IBM.WMQ;
    using IBM.XMS.WCF.NLS;
    using System.ServiceModel;

    public class ExceptionHelper
    {
        private static readonly TraceHelper trace_ =
                new TraceHelper(typeof(ExceptionHelper));

        /// <summary>
        /// Keys under which AddExceptionData stores codes in Exception.Data; the last three are
        /// also removed from plain exceptions met in the chain.
        /// </summary>
        private const string EXDATA_WCF_ERRORCODE = "IBM.XMS.WCF.ErrorCode";
        private const string EXDATA_XMS_ERRORCODE = "IBM.XMS.ErrorCode";
        private const string EXDATA_WMQ_REASONCODE = "IBM.WMQ.ReasonCode";
        private const string EXDATA_WMQ_COMPLETIONCODE = "IBM.WMQ.CompletionCode";

        public static System.Exception Create(Type classType,
                                       String messageName,
                                       Object[] messageParams,
                                       TraceHelper traceHelper,
                                       Object caller,
                                       System.Exception caughtException,
                                       string probeId)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("Create(Type,String,Object [ ],TraceHelper,Object,Exception,String)", classType, messageName, messageParams, traceHelper, caller, caughtException, probeId);
            }

            // traceHelper must not be null, because its TcInstance supplies the NLS helper used to
            // build the message.
            System.Exception ex = IBM.XMS.Util.ExceptionHelper.Create(classType,
                                                  messageName,
                                                  messageParams,
                                                  traceHelper.TcInstance.NLSHelper,
                                                  caller,
                                                  caughtException,
                                                  probeId);
            AddExceptionData(ex, messageName);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("Create(Type,String,Object [ ],TraceHelper,Object,Exception,String)", ex);
            }

            return ex;
        }

        public static System.Exception Create(Type classType,
                                                String messageName,
                                                Object[] messageParams,
                                                TraceHelper traceHelper,
                                                Object caller,
                                                System.Exception caughtException)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("Create(Type,String,Object [ ],TraceHelper,Object,Exception)", classType, messageName, messageParams, traceHelper, caller, caughtException);
            }

            // Same as the overload above, with null as the probe ID.
            System.Exception ex = IBM.XMS.Util.ExceptionHelper.Create(classType,
                                                  messageName,
                                                  messageParams,
                                                  traceHelper.TcInstance.NLSHelper,
                                                  caller,
                                                  caughtException,
                                                  null);
            AddExceptionData(ex, messageName);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("Create(Type,String,Object [ ],TraceHelper,Object,Exception)", ex);
            }

            return ex;
        }

        public static System.Exception Create(Type classType,
                                                String messageName,
                                                Object[] messageParams,
                                                TraceHelper traceHelper,
                                                Object caller)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("Create(Type,String,Object [ ],TraceHelper,Object)", classType, messageName, messageParams, traceHelper, caller);
            }

            // Neither a caught exception nor a probe ID is passed on.
            System.Exception ex = IBM.XMS.Util.ExceptionHelper.Create(classType,
                                                  messageName,
                                                  messageParams,
                                                  traceHelper.TcInstance.NLSHelper,
                                                  caller);
            AddExceptionData(ex, messageName);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("Create(Type,String,Object [ ],TraceHelper,Object)", ex);
            }

            return ex;
        }

        /// <summary>
        /// Scans for appropriate properties in the exception tree, and
        /// adds those properties to the root (first) exception.
        /// </summary>
        /// <param name="e">Top level exception</param>
        /// <param name="messageName">The message name</param>
        private static void AddExceptionData(System.Exception e, string messageName)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("AddExceptionData(Exception,String)", e, messageName);
            }

            string wcfErrorCode = null;
            // The WCF code is the final 9 characters; a 12-character name yields the substring
            // from index 3. A null name, or one shorter than 9, gives no code.
            if ((null != messageName) && (9<=messageName.Length))
            {
                wcfErrorCode = messageName.Substring(messageName.Length - 9);
            }

            string xmsErrorCode = null;
            string reasonCode = null;
            string completionCode = null;

            // Scanning starts below e, so codes held on e itself are never read.
            System.Exception cause = (null == e) ? null : e.InnerException;
            // Stops at the end of the chain or once both an XMS error code and a reason code are
            // found; exceptions deeper than that point keep their Data as it was.
            while ((null != cause) && ((null == reasonCode) || (null == xmsErrorCode)))
            {
                if (cause is XMSException)
                {
                    XMSException xmsException = (XMSException)cause;
                    // Only the first, outermost XMS error code is kept.
                    if (null == xmsErrorCode)
                    {
                        xmsErrorCode = xmsException.ErrorCode;
                    }
                    // LinkedException is preferred; InnerException is followed only when no linked
                    // exception is set, so an XMSException with both continues down the linked
                    // branch only.
                    cause = xmsException.LinkedException;
                    if (null == cause)
                    {
                        cause = xmsException.InnerException;
                    }
                }
                else if (cause is MQException)
                {
                    MQException mqException = (MQException)cause;
                    // Reason and completion codes come together from the first MQException only,
                    // so they always describe the same failure.
                    if (null == reasonCode)
                    {
                        reasonCode = mqException.ReasonCode.ToString();
                        completionCode = mqException.CompletionCode.ToString();
                    }
                    cause = mqException.InnerException;
                }
                else
                {
                    // Exceptions of other types lose these three codes, so the gathered codes are
                    // not duplicated on them; IDictionary.Remove does nothing when a key is
                    // absent.
                    cause.Data.Remove(EXDATA_XMS_ERRORCODE);
                    cause.Data.Remove(EXDATA_WMQ_REASONCODE);
                    cause.Data.Remove(EXDATA_WMQ_COMPLETIONCODE);
                    cause = cause.InnerException;
                }
            }

            // A null e leaves the chain unscanned and nothing is added.
            if (null != e)
            {
                if (null != wcfErrorCode)
                {
                    // Data.Add throws ArgumentException on a key already present, so e must not
                    // already carry any of these keys.
                    e.Data.Add(EXDATA_WCF_ERRORCODE, wcfErrorCode);
                }
            }

            if ((null != e) && (null != xmsErrorCode))
            {
                e.Data.Add(EXDATA_XMS_ERRORCODE, xmsErrorCode);
            }
            if ((null != e) && (null != reasonCode))
            {
                e.Data.Add(EXDATA_WMQ_REASONCODE, reasonCode);
            }
            // completionCode is only set together with reasonCode, so these two keys appear
            // together or not at all.
            if ((null != e) && (null != completionCode))
            {
                e.Data.Add(EXDATA_WMQ_COMPLETIONCODE, completionCode);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("AddExceptionData(Exception,String)");
            }
        }
    }
}
