using System;

using IBM.XMS.Provider;

using IBM.XMS.Admin.Objects;

using IBM.XMS.Match.Impl;
using IBM.XMS.Util;


namespace IBM.XMS.WMQ
{
  /// <summary>
  /// The <code>WmqFactoryFactory</code> is the provider implementation of the
  /// <code>ProviderFactoryFactory</code> class. It is only ever used by
  /// <code>FactoryFactory</code>, to load the provider implementation.
  /// </summary>
  ///
  /// <seealso cref="IBM.XMS.Provider.ProviderFactoryFactory" />
  /// <seealso cref="IBM.XMS.Admin.Objects.AdministeredObjectsFactoryFactory" />
  /// <seealso cref="IBM.XMS.Impl.FactoryFactory" />
  internal class WmqFactoryFactory : ProviderFactoryFactory
  {
    /// <summary>
    /// Standard ID string to identify this class
    /// </summary>
    ///
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqFactoryFactory),
      "WMQClient",
      "IBM.XMS.NLS.CWSMQMessages");

    /// <summary>
    /// The static singleton that represents this factory factory object.
    /// </summary>
    /// 
    private static ProviderFactoryFactory factoryFactory_;


    /// <summary>
    /// A WmqXmsFactory that will be returned by GetXmsFactory(). 
    /// </summary>
    private static WmqXmsFactory providerXmsFactory_ =
      new WmqXmsFactory();
    
    
    /// <summary>
    /// A WmqMatchSpace that will be returned by GetMatchSpace(). 
    /// </summary>
    private static ProviderMatchSpace providerMatchSpace_ = null;
   
   
    /// <summary>
    /// A WmqMessageFactory that will be returned by GetMessageFactory(). 
    /// </summary>
    private static ProviderMessageFactory providerMessageFactory =
      new WmqMessageFactory();

    /// <summary>
    /// Gets the singleton factory object.
    /// </summary>

    public static ProviderFactoryFactory GetInstance() 
    {
		// The instance is built on the first call only. Later calls return the same object,
		// because factoryFactory_ is never reset.
		if (factoryFactory_ == null) 
		  factoryFactory_ = new WmqFactoryFactory();
		   
		if (tc.DebugEnabled) Tr.Debug(tc, "getInstance()", new object[] { factoryFactory_ });

		return factoryFactory_;
    } // ----------------------------------------------------------------------        


    /// <summary>
    /// Instances are only created through <code>GetInstance()</code>.
    /// </summary>
    private WmqFactoryFactory()
    {
    } // ----------------------------------------------------------------------


    /// <summary>
    /// The implementation of this is simple, it just instantiates an instance of
    /// <code>WmqDestination</code>.
    /// </summary>
    public override ProviderDestination CreateProviderDestination(int destType,
                                                                  String name,
                                                                  XmsPropertyContext properties)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateProviderDestination(int,String,XmsPropertyContext)",
                                     new object[] { destType,
                                                    name,
                                                    properties });

      // The type, name and properties go to WmqDestination exactly as given. Any checking of
      // destType or a null name happens in that class, not here.
      ProviderDestination _returnValue = new WmqDestination(destType, name, properties);

      // The exit trace checks EntryEnabled, the same flag as the entry trace. That way entry and
      // exit records always appear in pairs.
      if (tc.EntryEnabled) Tr.Exit(tc, "CreateProviderDestination(int,String,XmsPropertyContext)",
                                    new object[] { _returnValue });
      return _returnValue; 
                                                                    
    } // ----------------------------------------------------------------------




    /// <summary>
    /// The <code>WmqXmsFactory</code> object encapsulates the specific
    /// properties that are defined for the WebSphere MQ provider. This
    /// <code>WmqXmsFactory</code> object is a singleton so multiple calls to
    /// this method will all return the same object.
    /// </summary>
    /// 
    /// <returns> The <code>ProviderXmsFactory</code> object that was provided
    /// by the factory.</returns>
    ///
    public override ProviderXmsFactory XmsFactory
    {
      get
      {
        // providerXmsFactory_ is created once by the static initializer and never reassigned.
        // Every read returns that one shared object, so changes made through it are seen by all
        // callers.
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetXmsFactory()", new object[] { "getter", providerXmsFactory_ });
          
        return providerXmsFactory_;
      } // ----------------------------------------------------------------------        
    }


    
    /// <summary>
    /// A WmqMatchSpace object is where information about matching messages to
    /// a MessageConsumer's selector is stored. This WmqMatchSpace object is a
    /// singleton so multiple calls to this method will all return the same
    /// object.
    /// </summary>
    /// 
    /// <returns> The <code>ProviderMatchSpace</code> singleton object that the
    /// factory provided.</returns>
    ///
    public override ProviderMatchSpace MatchSpace()
    {
      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetMatchSpace()", new object[] { providerMatchSpace_ });
        
      // providerMatchSpace_ starts as null and nothing in this class ever assigns it, so every
      // caller gets null here. Callers must be prepared for that.
      return providerMatchSpace_ ;
    } // ----------------------------------------------------------------------        

    
     
    /// <summary>
    /// The <code>WmqMessageFactory</code> object encapsulates the specific
    /// properties that are defined for the WebSphere MQ provider. This
    /// <code>WmqMessageFactory</code> object is a singleton so multiple calls
    /// to this method will all return the same object.
    /// </summary>
    /// 
    /// <returns> The <code>MessageFactory</code> object that was provided by the
    /// factory.</returns>
    ///
    public override ProviderMessageFactory MessageFactory
    {
      get
      {
        // providerMessageFactory is also created once at type initialisation and shared by all
        // callers. The debug trace only records which object is returned and does not change it.
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetMessageFactory()", new object[] { providerMessageFactory });
        return providerMessageFactory;
      } // ----------------------------------------------------------------------        
    }


    /// <summary>
    /// The <code>WmqMetaData</code> object encapsulates the specific properties
    /// to identify the WebSphere MQ XMS provider. This <code>WmqMetaData</code>
    /// object is not a singleton, so multiple calls to this method will
    /// return different objects.
    /// </summary>
    /// 
    /// <returns> The <code>ProviderMetaData</code> object that was provided by
    /// the factory.</returns>
    ///
    public override ProviderMetaData MetaData
    { 
      get
      {
        // A new WmqConnectionMetaData is built on every read, so two reads never return the same
        // object. Callers should not compare metadata by reference.
        ProviderMetaData providerMetaData = new WmqConnectionMetaData();
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetMetaData()", new object[] { providerMetaData });
        return providerMetaData;
      } // ----------------------------------------------------------------------        
    }


    /// <summary>
    /// The <code>WmqConnectionFactory</code> object is the specific object
    /// that the WebSphere MQ provider uses to provide the JMS
    /// <code>ConnectionFactory</code> interface. The <code>XMSProperties</code>
    /// provided contain the connection factory configuration.
    /// </summary>
    ///
    /// <seealso cref="IBM.XMS.Provider.XmsProperties" />
    ///
    public override ProviderConnectionFactory CreateProviderConnectionFactory(XmsPropertyContext properties)
    {
      // Building the trace argument array is guarded by the flag, so nothing is allocated when
      // tracing is off.
      if ( tc.EntryEnabled )
        Tr.Entry(tc, "CreateProviderConnectionFactory(XmsPropertyContext)",
                 new object[] { properties });

      // A new connection factory is built for each call, with its own properties. Factories made
      // from different property sets do not share state through this class.
      ProviderConnectionFactory _returnValue = new WmqConnectionFactory(
                                                       properties);
      if ( tc.EntryEnabled )
        Tr.Exit(tc, "CreateProviderConnectionFactory(XmsPropertyContext)",
                new object[] { _returnValue });

      return _returnValue;
    } // ----------------------------------------------------------------------        

  } 
} 
