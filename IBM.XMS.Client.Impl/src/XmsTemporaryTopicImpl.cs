/*
 * Represents a temporary topic made on a provider session and tied to the connection that created
 * it, so deleting it removes it from that connection's registry and from the provider.
 * Construction picks the provider library from the connection's provider version. It then asks the
 * session for a temporary topic destination, attaches it, and only after that sets the admin
 * object type property. Delete checks, in order, that the topic is not already deleted and not in
 * use, then unregisters it, deletes the provider destination and sets the flag.
 */
using System;
using IBM.XMS;

using IBM.XMS.Client;

using IBM.XMS.Provider;

using IBM.XMS.Util;


namespace IBM.XMS.Client.Impl
{
  /// <summary>
  /// Temporary topic; mirrors the temporary queue but with type code 2 and a different error on
  /// repeat delete.
  /// </summary>
  internal class XmsTemporaryTopicImpl : XmsDestinationImpl,
    TemporaryDestinationInternal
  {
    private static readonly TraceComponent tc = Tr.Register(
      typeof(XmsTemporaryTopicImpl),
      "XmsClientImpl",
      "IBM.XMS.NLS.CWSMQMessages");

    /// <summary>
    /// Kept for Delete, which casts it to XmsConnectionImpl to unregister this topic; any other
    /// IConnection implementation makes that cast throw.
    /// </summary>
    private IConnection connection;

    /// <summary>
    /// Becomes true only at the end of a successful Delete, and every later Delete checks it first.
    /// </summary>
    private bool deleted;

    /// <summary>
    /// The provider version is read from the connection before the base constructor runs, so a null
    /// connection fails before any trace entry; the name passed to the base is null.
    /// </summary>
    protected internal XmsTemporaryTopicImpl(
      IConnection connection,
      ProviderSession providerSession) :
      base(XmsTemporaryTopicImpl.GetProviderLib(connection.GetStringProperty("XMSC_WMQ_PROVIDER_VERSION")), null)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "XmsTemporaryTopicImpl(connection, providerSession)");
      }
      try
      {
        this.connection = connection;

        // Any exception from the session leaves the constructor unchanged; the finally block still
        // writes the trace exit.
        ProviderDestination providerDestination =
          providerSession.CreateTemporaryDestination(ProviderConstants.PROVIDER_DESTINATION_TYPE_TOPIC,
            this);

        // The provider destination is attached before any property is set on this object.
        SetProviderDestination(providerDestination);

        SetShortProperty("XMSC_ADMIN_OBJECT_TYPE",
                         0);
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "XmsTemporaryTopicImpl(connection, providerSession)");
        }
      }
    }

    /// <summary>
    /// The topic name is the destination name.
    /// </summary>
    public String TopicName
    {
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "TopicName.get()");
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "TopicName.get()");
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "TopicName.get()");
        }

        return Name;
      }
    }


    protected internal virtual IConnection Connection
    {
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "Connection.get()");
        }
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "Connection.get()");
        }
        return connection;
      }
    }

    public virtual bool Deleted
    {
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "Connection.get()");
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "Connection.get()");
        }

        return deleted;
      }
    }
    /// Delete the temporary topic.
    public virtual void Delete()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "Delete()");
      }

      try
      {
        // Deleting twice raises an invalid-destination error.
        if (Deleted)
        {
          ThrowTempTopicDeleted();
        }

        // Refused while the destination is still in use.
        if (UseCount > 0)
        {
          // The inserts are a label and the topic name, so the error reports which destination is
          // still in use.
          throw XMSErrUtils.NewException(typeof(XMSException),
                                         "XMSCC3025",
                                         new object[] { "Destiantion Name",
                                                        Name},
                                         null, null);
        }
        ((XmsConnectionImpl)this.connection).RemoveTemporaryDestination(this);


        // Unregistering from the connection comes first, so if the provider delete throws, the
        // connection no longer lists this topic while Deleted still reports false.
        ProviderDestination providerDestn = GetProviderDestination();

        if (providerDestn != null)
        {
          providerDestn.Delete();
        }

        // Set only after the provider delete returns; if it throws, the flag stays false.
        deleted = true;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "Delete()");
        }
      }
    }
    /// <summary>
    /// Same mapping as for temporary queues: major version 6 or lower, or unparsable dotless text,
    /// selects the older library; null or empty yields null.
    /// </summary>
    private static string GetProviderLib(string providerVersion)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "GetProviderVersion()");
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc,"GetProviderVersion()", providerVersion);
      }

      int ver = 0;
      string providerLib = null;

      if (providerVersion != null && providerVersion.Length > 0)
      {
        // A leading dot, as in ".5", gives IndexOf 0 and falls to the dotless branch, where the
        // parse fails and ver stays 0, selecting the older library.
        if (providerVersion.IndexOf('.') > 0)
        {
          // For "7.5" the substring is "7" and ver is 7; a non-numeric major part such as "x.1"
          // throws out to the caller, since only the dotless branch catches.
          ver = Convert.ToInt32(providerVersion.Substring(0, providerVersion.IndexOf('.')));

          if (tc.DumpEnabled)
          {
            Tr.Debug(tc, "GetProviderVersion()", ver);
          }
        }
        else
        {
          try
          {
            // For example "8" gives 8 and the newer library, while "abc" throws, is caught, and
            // leaves 0.
            ver = Convert.ToInt32(providerVersion);
            if (tc.DumpEnabled)
            {
              Tr.Debug(tc, "GetProviderVersion()",ver);
            }
          }
          catch (Exception)
          {
          }
        }

        if (ver <= 6)
        {
          providerLib = "IBM.XMS.WMQ";
        }
        else
        {
          providerLib = "IBM.XMS.Client.WMQ";
        }
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "GetProviderVersion()");
      }
	return providerLib;
    }

    /// <summary>
    /// Builds an InvalidDestinationException with no inserts, traces it when debug is on, and
    /// throws, so it never returns normally.
    /// </summary>
    private void ThrowTempTopicDeleted()
    {
      Exception e = XMSErrUtils.NewException(
        typeof(InvalidDestinationException),
        "TEMPTOPIC_DELETED_CWSMQ0184",
        new object[0], null, null, tc, null);
      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }
      throw e;
    }
  }
}
