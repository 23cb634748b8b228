namespace IBM.XMS.Client.WMQ
{
  using IBM.XMS.Provider;
  using IBM.WMQ.Nmqi;

  /// <summary> Interface that groups the methods that a Session exposes to other classes in the
  /// WMQ XMS package. The methods in the XMS API Sessions can simply delegate to this interface.
  /// Note same methods also appear on the XMSContext class.
  /// </summary>
  interface WmqCommonSession : ProviderSession, XmsPropertyContext,
    XmsReadablePropertyContext
  {
    /// <summary>Returns the Connection associated with this Session.</summary>
    WmqConnection GetConnection();

    /// <summary>Returns the Handle for the underlying native queue manager connection.</summary>
    Hconn Hconn
    {
      // Handle for the native connection; callers use it with the NmqiMQ object below.
      get;
    }

    /// <summary>Gets the JMQI NmqiEnvironment object.</summary>
    NmqiEnvironment NmqiEnvironment
    {
      // Environment object paired with the NmqiMQ interface of this session.
      get;
    }

    /// <summary>Gets the JMQI NmqiMQ object.</summary>
    NmqiMQ NmqiMQ
    {
      get;
    }
  }
}
