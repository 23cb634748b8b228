/*
 * Hands out the WMQ provider's factories. The static constructor installs a WmqXmsFactory and a
 * WmqMessageFactory into shared static fields of ProviderFactoryFactory, and the XmsFactory and
 * MessageFactory getters return those fields, so every instance shares them. GetInstance lazily
 * creates one shared WmqFactoryFactory. Connection factories and destinations are built fresh on
 * each call from the given property context, and Capabilities builds its table once on first use.
 */
using System.Collections;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Admin.Objects;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.WMQ
{
	public class WmqFactoryFactory : ProviderFactoryFactory
	{
	  public const string forceClientProperty = "XMSC_WMQ_FORCEALLOWCLIENTCONNECTION";
	  public const string overrideProviderVersion = "XMSC_WMQ_OVERRIDEPROVIDERVERSION";

	  private static readonly TraceComponent tc = Tr.Register(typeof(IBM.XMS.Client.WMQ.WmqFactoryFactory), "XmsFactories", "IBM.XMS.NLS.CWSMQMessages");

	  private static Hashtable capabilities = null;
	  private static ProviderMatchSpace providerMatchSpace = null;
	  private static ProviderFactoryFactory factoryFactory = null;

	  public WmqFactoryFactory( )
	  {
	    if (tc.EntryEnabled) Tr.Entry(tc, "WmqFactoryFactory_ctor()");

	    if (tc.EntryEnabled) Tr.Exit(tc, "WmqFactoryFactory_ctor()");
	  }

	  static WmqFactoryFactory()
	  {
	    if (tc.EntryEnabled) Tr.Entry(tc, "WmqFactoryFactory_ctor(static)");

	    // Runs once, before the first instance is made or a static member is used, so the getters
	    // below see these fields set. Creating the WmqMessageFactory also runs its own static
	    // setup, which loads the IBM.XMS.WMQ assembly and lets a load failure escape from here.
	    ProviderFactoryFactory.providerXmsFactory = new WmqXmsFactory();
	    ProviderFactoryFactory.providerMessageFactory = new WmqMessageFactory();

	    if (tc.EntryEnabled) Tr.Exit(tc, "WmqFactoryFactory_ctor(static)");
	  }

	  public override ProviderXmsFactory XmsFactory
	  {
	    get
	    {
	      if (tc.EntryEnabled) Tr.Entry(tc, "XmsFactory.get()");

	      if (tc.EntryEnabled) Tr.Exit(tc, "XmsFactory.get()");

	      return ProviderFactoryFactory.providerXmsFactory;
	    }
	  }

      public override ProviderMessageFactory MessageFactory
      {
        get
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "MessageFactory.get()");

		  if (tc.EntryEnabled) Tr.Exit(tc, "MessageFactory.get()");

          return ProviderFactoryFactory.providerMessageFactory;
        }
      }

	  public override ProviderMetaData MetaData 
	  {
	    get
	    {
		  if (tc.EntryEnabled) Tr.Entry(tc, "MetaData.get()");
          // Each call returns a new WmqMetaData object rather than a cached one.
          ProviderMetaData pmd = new WmqMetaData("7.0.0.0");

	      if (tc.EntryEnabled) Tr.Exit(tc, "MetaData.get()");
          return pmd;
	    }
	  }

	  public static ProviderFactoryFactory GetInstance()
	  {
	    if (tc.EntryEnabled) Tr.Entry(tc, "GetInstance()");

        // The first call creates the instance, and later calls return that same object.
        if (factoryFactory == null)
        {  // avoid the initial cost of instantiating this object unless it's needed
            factoryFactory = new WmqFactoryFactory();
        }

	    if (tc.EntryEnabled) Tr.Exit(tc, "GetInstance()");

	    return factoryFactory;
	  }

	  public virtual Hashtable Capabilities()
	  {
	    if (tc.EntryEnabled) Tr.Entry(tc, "Capabilities()");

	    if(capabilities == null)
	    {
	      // The table is wrapped with Hashtable.Synchronized, so reads and writes through this
	      // wrapper take its lock. It ends with five entries, each set to true.
	      capabilities = Hashtable.Synchronized(new Hashtable());
	      capabilities.Add("XMSC_CAPABILITY_TRANSACTIONS_LOCAL", true);
	      capabilities.Add("XMSC_CAPABILITY_ASF", true);
	      capabilities.Add("XMSC_CAPABILITY_POINT_TO_POINT", true);
	      capabilities.Add("XMSC_CAPABILITY_PUBLISH_SUBSCRIBE", true);
	      capabilities.Add("XMSC_CAPABILITY_USERNAME_PASSWORD", true);
	    }

	    if (tc.EntryEnabled) Tr.Exit(tc, "Capabilities()");

	    return capabilities;
	  }

	  public override ProviderMatchSpace MatchSpace()
	  {
	    if (tc.EntryEnabled) Tr.Entry(tc, "MatchSpace()");

	    if (tc.EntryEnabled) Tr.Exit(tc, "MatchSpace()");

	    return providerMatchSpace;
	  }

	  public override ProviderConnectionFactory CreateProviderConnectionFactory(XmsPropertyContext properties)
	  {
	    if (tc.EntryEnabled) Tr.Entry(tc, "CreateProviderConnectionFactory(XmsPropertyContext)");

	    // A new connection factory is made on every call from the given property context, and none
	    // is cached.
	    ProviderConnectionFactory providerConnectionFactory = new WmqConnectionFactory(properties);

	    if (tc.EntryEnabled) Tr.Exit(tc, "CreateProviderConnectionFactory(XmsPropertyContext)");

	    return providerConnectionFactory;
	  }

	  public override ProviderDestination CreateProviderDestination(int destType, string name, XmsPropertyContext properties)
	  {
	    if (tc.EntryEnabled) Tr.Entry(tc, "CreateProviderDestination(destType,name,properties)");
	    WmqDestination dest = null;

	    dest = new WmqDestination(destType, name, properties);

	    if (tc.EntryEnabled) Tr.Exit(tc, "CreateProviderDestination(destType,name,properties)");

	    return dest;
	  }

	}
}
