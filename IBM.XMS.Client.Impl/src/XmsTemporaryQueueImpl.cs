/*
 * Implements a temporary queue that is created through a connection's provider session and can be
 * deleted once. The constructor first derives a provider library name from the connection's
 * provider version string and passes it to the base class. It then asks the provider session to
 * create the underlying temporary destination. Delete checks the deleted flag and the use count.
 * Under the connection's deletion lock it then unregisters the queue from the connection, deletes
 * the provider destination and sets the flag.
 */
using System;
using IBM.XMS;

using IBM.XMS.Client;

using IBM.XMS.Provider;

using IBM.XMS.Util;


namespace IBM.XMS.Client.Impl
{
  internal class XmsTemporaryQueueImpl : XmsDestinationImpl,
       TemporaryDestinationInternal
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(XmsTemporaryQueueImpl),
      "XmsClientImpl",
      "IBM.XMS.NLS.CWSMQMessages");

    /// <summary>
    /// The connection this queue was created through; Delete casts it to XmsConnectionImpl to get
    /// the shared deletion lock and to unregister the queue.
    /// </summary>
    private IConnection connection;

    /// <summary>
    /// Becomes true only inside Delete, under the connection's deletion lock, after the provider
    /// destination is deleted.
    /// </summary>
    private bool deleted;

    /// <summary>
    /// The base constructor runs GetProviderLib before this body, so a malformed dotted version
    /// string fails the construction before any provider destination exists.
    /// </summary>
    protected internal XmsTemporaryQueueImpl(
      IConnection connection,
      ProviderSession providerSession): 
           base(XmsTemporaryQueueImpl.GetProviderLib(connection.GetStringProperty("XMSC_WMQ_PROVIDER_VERSION")), null)
    {
      ProviderDestination providerDestination;
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "XmsTemporaryQueueImpl_ctor(connection, providerSession)");
      }
      try
      {
        this.connection = connection;
        providerDestination = providerSession.CreateTemporaryDestination(ProviderConstants.PROVIDER_DESTINATION_TYPE_QUEUE,
            this);

        SetProviderDestination(providerDestination);

        // The admin object type is set only after the provider destination is attached, because
        // properties are stored against the destination just set.
        SetShortProperty("XMSC_ADMIN_OBJECT_TYPE",
            0);
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "XmsTemporaryQueueImpl(connection, providerSession)");
        }
      }
    }

    /// <summary>
    /// This overload creates no provider destination and leaves the connection field unset.
    /// </summary>
    protected internal XmsTemporaryQueueImpl (string ConnectionType):
       base(ConnectionType, null)
    {
    }

    protected internal virtual IConnection Connection
    {
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "Connection_get()");
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "Connection_get()");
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
          Tr.Entry(tc, "Name_get()");
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Deleted = " + deleted);
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "Name_get()");
        }

        return deleted;
      }
    }

    /// <summary>
    /// Delete the temporary queue.
    /// </summary>
    /// <exception> XMSException temporary queue is referenced. </exception>

    public virtual void Delete()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "Delete()");
      }

      try
      {
        // A second Delete call fails here with an IllegalStateException instead of repeating the
        // deletion.
        if (Deleted)
        {
          ThrowQueueClosed();
        }

        // A positive use count means the queue is still referenced, so deletion is refused with
        // XMSCC3002 naming the destination.
        if (UseCount > 0)
        {
          throw XMSErrUtils.NewException(typeof(XMSException),
                                         "XMSCC3002",
                                         new object[] { "Destination Name",
                                                        Name},
                                         null, null);
        }

        // The flag is checked again under the lock because two threads can both pass the earlier
        // check; only the first to take the lock deletes. If the provider deletion throws, the
        // queue is already removed from the connection but deleted stays false.
        lock (((XmsConnectionImpl)this.connection).DeleteTempDestnLock)
        {
          if (!Deleted)
          {
            ((XmsConnectionImpl)this.connection).RemoveTemporaryDestination(this);

            ProviderDestination providerDestn = GetProviderDestination();

            if (providerDestn != null)
            {
              providerDestn.Delete();
            }
            deleted = true;

          }
        }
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
    /// Returns the library name from the major version. For "7.0.1", the text before the first '.'
    /// is "7", giving 7 and "IBM.XMS.Client.WMQ"; "6" gives "IBM.XMS.WMQ". Null or empty input
    /// returns null.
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
        // A leading dot (IndexOf returns 0) falls to the else branch. There ".5" fails conversion,
        // the error is swallowed and ver stays 0. A non-numeric prefix such as "a.b" throws,
        // uncaught, from this branch.
        if (providerVersion.IndexOf('.') > 0)
        {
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
    /// Builds an IllegalStateException with the queue-closed message, traces it when debug is
    /// enabled and throws it.
    /// </summary>
    private void ThrowQueueClosed()
    {
      Exception e = XMSErrUtils.NewException(typeof(IllegalStateException),
                                           "QUEUE_CLOSED_CWSMQ0183",
                                           null, null,
                                           this, tc, null);
      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }
      throw e;

    }
  }
}
