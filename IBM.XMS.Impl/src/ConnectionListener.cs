/*
 * Turns MeQuiescing, MeTerminated, communications-failure and asynchronous-consumer notifications
 * from the core layer into XMSException objects and passes each one to the owning Connection
 * through ReportException. Every callback follows the same steps: an entry trace, an optional
 * debug trace of the parameters, building the exception from a message key through
 * XMSErrUtil.NewException, reporting it, then an exit trace. The listener keeps no state of its
 * own besides the Connection it reports to.
 */
using System;

using IBM.XMS.Core;
using IBM.XMS.Util;
namespace IBM.XMS.Impl
{
	internal class ConnectionListener : ISICoreConnectionListener
	{
	    #region Private members

	    /// <summary>Trace Items</summary>
	    private static readonly TraceComponent tc =
	        Tr.Register(typeof(ConnectionListener),
	        "XmsExternal",
	        "IBM.XMS.NLS.CWSIAXMSMessages");

	    /// <summary>
	    /// Receives every exception built here. It is set once in the constructor and must not be
	    /// null, because each callback calls ReportException on it without a check.
	    /// </summary>
	    private Connection connection_;

	    #endregion // Private members


	    #region Constructor

	    public ConnectionListener(Connection connection)
	    {
	        connection_ = connection;
	    }
	    #endregion Constructor

	    #region Methods of the ISICoreConnectionListener interface

	    public void MeQuiescing(ISICoreConnection connection)
	    {
	        // Entry and exit traces are guarded by EntryEnabled and the parameter trace by
	        // DebugEnabled, so the string concatenation is skipped when tracing is off.
	        if (tc.EntryEnabled)
	            Tr.Entry(tc, "MeQuiescing()");
	        if (tc.DebugEnabled)
	            Tr.Debug(tc, "MeQuiescing(): Params: " + connection);

	        // The connection argument is only traced. Apart from the type, the key and this, every
	        // argument here is null, so nothing from the notification reaches the exception.
	        XMSException jmsException =
	            (XMSException)XMSErrUtil.NewException(
	                typeof(XMSException),
	                "ME_QUIESCE_CWSIA0342",
	                null,
	                null,
	                this,
	                null,
	                null);

	        connection_.ReportException(jmsException);

	        if (tc.EntryEnabled)
	            Tr.Exit(tc, "MeQuiescing()");
	    } // MeQuiescing

	    public void MeTerminated(ISICoreConnection connection)
	    {
	        if (tc.EntryEnabled)
	            Tr.Entry(tc, "MeTerminated()");
	        if (tc.DebugEnabled)
	        {
	            Tr.Debug(tc, "MeTerminated(): Params:");
	            Tr.Debug(tc, "MeTerminated(): connection = " + connection);
	        }

	        // Built the same way as in MeQuiescing but with its own key, and tc is passed as the
	        // sixth argument instead of null.
	        XMSException jmsException =
	            (XMSException)XMSErrUtil.NewException(
	                typeof(XMSException),
	                "ME_TERMINATED_CWSIA0344",
	                null,
	                null,
	                this,
	                tc,
	                null);
	        connection_.ReportException(jmsException);

	        if (tc.EntryEnabled)
	            Tr.Exit(tc, "MeTerminated()");
	    } // MeTerminated

	    public void CommsFailure(
	        ISICoreConnection connection,
	        SIConnectionLostException exception)
	    {
	        if (tc.EntryEnabled)
	            Tr.Entry(tc, "CommsFailure()");
	        if (tc.DebugEnabled)
	        {
	            Tr.Debug(tc, "CommsFailure(): Params:");
	            Tr.Debug(tc, "CommsFailure(): connection = " + connection);
	            Tr.Debug(tc, "CommsFailure(): exception = " + exception);
	        }

	        // The received SIConnectionLostException goes both into the inserts array and in the
	        // fourth argument, and an identifier string is given last where the two Me callbacks
	        // pass null.
	        XMSException jmsException =
	            (XMSException)XMSErrUtil.NewException(
	                typeof(XMSException),
	                "COMMS_FAILURE_CWSIA0343",
	                new Object[] { exception},
	                exception,
	                this,
	                tc,
                    "XMS_IMPL_63");

	        // There is no try/finally, so if ReportException throws, the exception propagates to
	        // the caller and the exit trace is skipped.
	        connection_.ReportException(jmsException);

	        if (tc.EntryEnabled)
	            Tr.Exit(tc, "CommsFailure()");
	    } // CommsFailure

	    public void AsynchronousException(
	        IConsumerSession consumer, Exception exception)
	    {
	        if (tc.EntryEnabled)
	            Tr.Entry(tc, "AsynchronousException()");
	        if (tc.DebugEnabled)
	        {
	            Tr.Debug(
	                tc,
	                "AsynchronousException(): Params: consumer = "
	                + consumer + " exception = " + exception);
	        }

	        // The consumer appears only in the debug trace and is never passed to NewException, so
	        // only the received exception travels with the report.
	        XMSException jmsException =
	            (XMSException)XMSErrUtil.NewException(
	                typeof(XMSException),
	                "ASYNC_EXCEPTION_CWSIA0341",
	                new Object[] { exception},
	                exception,
	                this,
	                tc,
                    "XMS_IMPL_64");
	        // arg0 = wrapped (by core API) exception
	        connection_.ReportException(jmsException);

	        if (tc.EntryEnabled)
	            Tr.Exit(tc, "AsynchronousException()");
	    } // AsynchronousException
	    #endregion Methods of the ISICoreConnectionListener interface

	} // class ConnectionListener
} // namespace IBM.XMS.Impl
