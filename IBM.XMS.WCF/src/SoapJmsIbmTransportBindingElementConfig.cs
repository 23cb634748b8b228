using System;
using System.Configuration;
using System.ComponentModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
namespace IBM.XMS.WCF
{
  /// <summary>
  /// This configuration object forms part of the configuration system for the
  /// WCF messaging architecture. It provides the type information and some
  /// of the initialization information for the SoapJmsIbmTransportBindingElement,
  /// which is a WCF messaging architecture TransportBindingElement.
  /// </summary>
  public class SoapJmsIbmTransportBindingElementConfig :
                        BindingElementExtensionElement
  {
    /// <summary>
    /// One shared trace helper serves all instances; each trace call is guarded by EntryEnabled so
    /// the argument lists are not built when entry tracing is off.
    /// </summary>
    private static readonly TraceHelper trace_ =
                        new TraceHelper(typeof(SoapJmsIbmTransportBindingElementConfig));
    /// <summary>
    /// Constructor for the SoapJmsIbmTransportBindingElementConfig.
    /// </summary>
    public SoapJmsIbmTransportBindingElementConfig()
    {
      if (trace_.EntryEnabled) trace_.Entry("<init>SoapJmsIbmTransportBindingElementConfig()");
      if (trace_.EntryEnabled) trace_.Exit("<init>SoapJmsIbmTransportBindingElementConfig()");
    }


    /// <summary>
    /// Gets the type of binding element.  This configuration system needs this
    /// value to create an instance of the SoapJmsIbmTransportBindingElementConfig
    /// class.
    /// </summary>
    public override Type BindingElementType
    {
      get
      {
        // The configuration system uses this type to decide which binding element this section
        // stands for, so it must match the type that CreateBindingElement builds.
        return typeof(SoapJmsIbmTransportBindingElement);
      }
    }


    /// <summary>
    /// Creates a binding element using this configuration object.
    /// </summary>
    ///
    /// <returns>A binding element initialized using this configuration object.</returns>
    protected override BindingElement CreateBindingElement()
    {
      if (trace_.EntryEnabled) trace_.Entry("CreateBindingElement()");
      // A new element starts with its own defaults, and ApplyConfiguration then overwrites the
      // four configured values, so the configured values always win.
      SoapJmsIbmTransportBindingElement bindingElement = new SoapJmsIbmTransportBindingElement();
      ApplyConfiguration(bindingElement);
      if (trace_.EntryEnabled) trace_.Exit("CreateBindingElement()", bindingElement);
      return bindingElement;
    }

    // See comments on the properties below in the Properties Overrides section.
    [ConfigurationProperty("maxBufferPoolSize", DefaultValue = XmsDefaults.MaxBufferPoolSize)]
    [LongValidator(MinValue = 0)]
    public long MaxBufferPoolSize
    {
      // The attribute name "maxBufferPoolSize" must stay the same here, in the attribute above and
      // in Properties, or reads and writes go to different entries. The default 0x10000 is 65536
      // bytes.
      get { return (long)base["maxBufferPoolSize"]; }
      set { base["maxBufferPoolSize"] = value; }
    }

    /// <summary>
    /// The XML name is "maxMessageSize", but the property is MaxReceivedMessageSize. The default
    /// 5242880 is 5 × 1024 × 1024, or 5 MB. The minimum of 1 rejects a zero or negative limit.
    /// </summary>
    [ConfigurationProperty("maxMessageSize", DefaultValue = XmsDefaults.MaxReceivedMessageSize)]
    [IntegerValidator(MinValue = 1)]
    public int MaxReceivedMessageSize
    {
      get { return (int)base["maxMessageSize"]; }
      set { base["maxMessageSize"] = value; }
    }

    /// <summary>
    /// Only 0 and 1 pass the validator attribute, and 0 is the default.
    /// </summary>
    [ConfigurationProperty("clientConnectionMode", DefaultValue = XmsDefaults.ClientConnectionMode)]
    [IntegerValidator(MinValue = 0, MaxValue = 1)]
    public int ClientConnectionMode
    {
      get { return (int)base["clientConnectionMode"]; }
      set { base["clientConnectionMode"] = value; }
    }

    /// <summary>
    /// The default is 16 concurrent calls. Zero passes the validator attribute.
    /// </summary>
    [ConfigurationProperty("maxConcurrentCalls", DefaultValue = XmsDefaults.MaxConcurrentCalls)]
    [IntegerValidator(MinValue = 0)]
    public int MaxConcurrentCalls
    {
      get { return (int)base["maxConcurrentCalls"]; }
      set { base["maxConcurrentCalls"] = value; }
    }

    /// <summary>
    /// Applies the configuration system information to the specified binding element instance.
    /// </summary>
    /// <param name="bindingElement">A binding element to which to apply the configuration properties.</param>
    public override void ApplyConfiguration(System.ServiceModel.Channels.BindingElement bindingElement)
    {
      if (trace_.EntryEnabled) trace_.Entry("ApplyConfiguration(BindingElement)",
                                            bindingElement);

      // The base class applies the settings it handles itself first, and the transport-specific
      // values are set after that.
      base.ApplyConfiguration(bindingElement);

      // This cast throws InvalidCastException if the element is not a
      // SoapJmsIbmTransportBindingElement, so only elements of the type named by
      // BindingElementType can be passed in.
      SoapJmsIbmTransportBindingElement xmsTransportBindingElement =
                                (SoapJmsIbmTransportBindingElement)bindingElement;

      xmsTransportBindingElement.MaxBufferPoolSize = this.MaxBufferPoolSize;
      xmsTransportBindingElement.MaxReceivedMessageSize = this.MaxReceivedMessageSize;
      xmsTransportBindingElement.ClientConnectionMode = this.ClientConnectionMode;
      xmsTransportBindingElement.MaxConcurrentCalls = this.MaxConcurrentCalls;

      if (trace_.EntryEnabled) trace_.Exit("ApplyConfiguration(BindingElement)");
    }

    /// <summary>
    /// Copies the configuration system information from a template instance of this configuration object into this instance.
    /// </summary>
    /// <param name="from">A reference to the configuration object that should be copied into this object.</param>
    public override void CopyFrom(
                          ServiceModelExtensionElement from)
    {
      if (trace_.EntryEnabled) trace_.Entry("CopyFrom(ServiceModelExtensionElement)", from);
      // The base copy runs first. The cast below throws if the source is another kind of extension
      // element.
      base.CopyFrom(from);
      SoapJmsIbmTransportBindingElementConfig fromConfig =
                       (SoapJmsIbmTransportBindingElementConfig)from;
                       this.MaxBufferPoolSize = fromConfig.MaxBufferPoolSize;
      this.MaxReceivedMessageSize = fromConfig.MaxReceivedMessageSize;
      this.ClientConnectionMode = fromConfig.ClientConnectionMode;
      this.MaxConcurrentCalls = fromConfig.MaxConcurrentCalls;
      if (trace_.EntryEnabled) trace_.Exit("CopyFrom(ServiceModelExtensionElement)");
    }

    /// <summary>
    /// Initializes the configuration object.
    /// </summary>
    ///
    /// <param name="bindingElement">The initial binding element.</param>
    protected override void InitializeFrom(BindingElement bindingElement)
    {
      if (trace_.EntryEnabled) trace_.Entry("InitializeFrom(BindingElement)", bindingElement);
      base.InitializeFrom(bindingElement);

      SoapJmsIbmTransportBindingElement xmsbindingElement =
        (SoapJmsIbmTransportBindingElement)bindingElement;

      this.MaxBufferPoolSize = xmsbindingElement.MaxBufferPoolSize;
      // The element may hold its size as a wider type, so this narrows it to int. A value above
      // Int32.MaxValue would not keep its value here.
      this.MaxReceivedMessageSize = (int)xmsbindingElement.MaxReceivedMessageSize;
      this.ClientConnectionMode = xmsbindingElement.ClientConnectionMode;
      this.MaxConcurrentCalls = xmsbindingElement.MaxConcurrentCalls;
      if (trace_.EntryEnabled) trace_.Exit("InitializeFrom(BindingElement)");
    }

    #region Properties Overrides

    /// <summary>
    /// This class manages the set of properties in the configuration object.
    ///If an element in the section is not recognized as a valid property then
    /// an exception may be thrown.
    /// </summary>
    protected override ConfigurationPropertyCollection Properties
    {
      get
      {
        // The four entries added here must use the same names, types and defaults as the
        // ConfigurationProperty attributes above. The size limits are repeated here as explicit
        // validators: at least 0 for the pool and at least 1 for the message size.
        ConfigurationPropertyCollection properties = base.Properties;
        properties.Add(
          new ConfigurationProperty("maxBufferPoolSize",
          typeof(long),
          XmsDefaults.MaxBufferPoolSize,
          null,
          new LongValidator(0, Int64.MaxValue),
          ConfigurationPropertyOptions.None));
        properties.Add(
          new ConfigurationProperty("maxMessageSize",
          typeof(int),
          XmsDefaults.MaxReceivedMessageSize,
          null,
          new IntegerValidator(1, Int32.MaxValue),
          ConfigurationPropertyOptions.None));
        properties.Add(
          new ConfigurationProperty("clientConnectionMode",
          typeof(int),
          XmsDefaults.ClientConnectionMode,
          null,
          null,
          ConfigurationPropertyOptions.None));
        properties.Add(
          new ConfigurationProperty("maxConcurrentCalls",
          typeof(int),
          XmsDefaults.MaxConcurrentCalls,
          null,
          null,
          ConfigurationPropertyOptions.None));

        return properties;
      }
    }
    #endregion
  }
}
