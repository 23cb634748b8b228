using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel;

namespace IBM.XMS.WCF
{
  /// <summary>
  /// This class provide a URL scheme for sending and receiving the messages 
  /// over WMQ transport.
  /// </summary>
  /// <remarks>
  /// <para>
  /// It allows channel constructors to CreateChannelFactory and CreateChannelListener.
  /// </para>
  /// </remarks>
  public class SoapJmsIbmTransportBindingElement : TransportBindingElement, IPolicyExportExtension, IWsdlExportExtension

  {    
    private static readonly TraceHelper trace_ =
      new TraceHelper(typeof(SoapJmsIbmTransportBindingElement));

    /// <summary>
    /// A member to store client connection mode.
    /// </summary>
    private int clientConnectionMode_;

    /// <summary>
    /// A member to store the maximum number of asynchronous concurrent calls 
    /// that are allowed on the receiver.
    /// </summary>
    private int maxConcurrentCalls_;

    /// <summary>
    /// Initializes a new instance of the SoapJmsIbmTransportBindingElement class.
    /// </summary>
    public SoapJmsIbmTransportBindingElement()
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("<init>SoapJmsIbmTransportBindingElement()");
      }

      // The defaults are client connection mode 0 and 16 concurrent calls; Clone copies both.
      clientConnectionMode_ = XmsDefaults.ClientConnectionMode;
      maxConcurrentCalls_ = XmsDefaults.MaxConcurrentCalls;
            
      if (trace_.EntryEnabled)
      {
        trace_.Exit("<init>SoapJmsIbmTransportBindingElement()");
      }
    }


      ///<summary>
      /// Constructs a new SoapJmsIbmTransportBindingElement by cloning another one.
      ///</summary>
      ///<param name="other">The SoapJmsIbmTransportBindingElement being cloned.</param>
      /// <remarks>
      /// Internal use since it is for binding only.
      /// </remarks>
      protected SoapJmsIbmTransportBindingElement(SoapJmsIbmTransportBindingElement other) :
      base(other)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("<init>SoapJmsIbmTransportBindingElement(SoapJmsIbmTransportBindingElement)", other);
      }

      this.clientConnectionMode_ = other.clientConnectionMode_;
      this.maxConcurrentCalls_ = other.maxConcurrentCalls_;

      if (trace_.EntryEnabled)
      {
        trace_.Exit("<init>SoapJmsIbmTransportBindingElement(SoapJmsIbmTransportBindingElement)");
      }
    }


    /// <summary>
    /// Gets the type of connection mode used by WMQ client.
    /// </summary>
    public int ClientConnectionMode
    {
      get 
      {
        return clientConnectionMode_;
      }
      set 
      {
        // Only the values 0 and 1 are accepted; any other value is rejected without changing the
        // current setting.
        if ( (value != XmsWCFBindingProperty.AS_URI) &&
             (value != XmsWCFBindingProperty.CLIENT_UNMANAGED) )             
        {
          Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                                               "INVALID_PROP_WCFCH0501",
                                               new Object[] { "clientConnectionMode", value },
                                               trace_,
                                               this);
          throw e;
        }
        clientConnectionMode_ = value;
      }
    }

    /// <summary>
    /// The MaxConcurrentCalls property controls the
    /// maximum number of concurrent asynchronous calls
    /// that are allowed on the receiver.
    /// </summary>
    public int MaxConcurrentCalls
    {
      get
      {
        return maxConcurrentCalls_;
      }
      set
      {
        // Zero is accepted; only negative values are rejected.
        if ( value < 0 )
        {
          Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                                               "INVALID_PROP_WCFCH0501",
                                               new Object[] { "maxConcurrentCalls", value },
                                               trace_,
                                               this);
          throw e;
        }
        maxConcurrentCalls_ = value;
      }
    }

    /// <summary>
    /// The scheme property.
    /// </summary>
    public override string Scheme
    {
      get
      {
        return "jms";
      }
    }

    /// <summary>
    /// The method is used to get the properties from binding element.
    /// </summary>
    /// <typeparam name="T"> The type T</typeparam>
    /// <param name="context">
    /// The BindingContext class represents an ordered collection of all BindingElement
    /// objects, including the custom binding element.
    /// </param>
    /// <returns>The required object from the binding stack or from the properties of the channel.</returns>
    public override T GetProperty<T>(BindingContext context)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("GetProperty<T>(BindingContext)", context);
      }

      if (context == null)
      {
        Exception e = ExceptionHelper.Create(typeof(ArgumentNullException),
                                             "NO_CONTEXT_WCFCH0401",
                                             null,
                                             trace_,
                                             this,
                                             null,
                                             "WCF009001");
        if (trace_.EntryEnabled)
          trace_.throwBlock("GetProperty<T>(BindingContext)", e);
        throw e;
      }

      //As we know that we always are the lowest binding element
      //so if we have not handled the request we should let the
      //underlying binding elements to get properties from context
      //push that thread in the BindingContext.
      T retVal = context.GetInnerProperty<T>();

      // Without an encoding element the channels use the default encoder, so its message version
      // is the binding's.
      if (retVal == null && typeof(T) == typeof(MessageVersion))
      {
        retVal = (T)(object)XmsConstants.MessageVersion;
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("GetProperty<T>(BindingContext)", retVal);
      }
      return retVal;
    }
 

    /// <summary>
    /// The method builds a channel which is the primary way of sending and
    /// receiving messages. This method is used for binding only.
    /// </summary>
    /// <typeparam name="TChannel"> The channel type required as per the contract.</typeparam>
    /// <param name="context">
    /// The BindingContext class represents an ordered collection of all BindingElement
    /// objects, including the custom binding element.
    /// </param>
    /// <returns>An instance of a type that implements the interface passed as the type parameter TChannel.</returns>
    public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("BuildChannelFactory<TChannel>(BindingContext)", context);
      }

      if (context == null)
      {
        Exception e1 = ExceptionHelper.Create(typeof(ArgumentNullException),
                                              "NO_CONTEXT_WCFCH0401",
                                              null,
                                              trace_,
                                              this,
                                              null,
                                              "WCF009002");

        if (trace_.EntryEnabled)
          trace_.throwBlock("BuildChannelFactory<TChannel>(BindingContext)", e1, 1);
        throw e1;
      }

      if (!CanBuildChannelFactory<TChannel>(context))
      {
        Exception e2 = ExceptionHelper.Create(typeof(ArgumentException),
                                              "INVALID_CHANNEL_TYPE_WCFCH0402",
                                              new Object[] { typeof(TChannel).Name },
                                              trace_,
                                              this);
        if (trace_.EntryEnabled)
          trace_.throwBlock("BuildChannelFactory<TChannel>(BindingContext)", e2, 2);
        throw e2;
      }
      

      XmsChannelFactory<TChannel> factory = new XmsChannelFactory<TChannel>(this, context);
      
      IChannelFactory<TChannel> retVal = factory;
      
      if (trace_.EntryEnabled)
      {
        trace_.Exit("BuildChannelFactory<TChannel>(BindingContext)", retVal);
      }
      return retVal;
    }

    /// <summary>
    /// The method builds a channel listener responsible for listening on a URI.
    /// This method is used for binding only.
    /// </summary>
    /// <typeparam name="TChannel">A type of T as the return.</typeparam>
    /// <param name="context">
    /// The BindingContext class represents an ordered collection of all BindingElement
    /// objects, including the custom binding element.
    /// </param>
    /// <returns>A type of T as the return.</returns>
    public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("BuildChannelListener<TChannel>(BindingContext)", context);
      }

      if (context == null)
      {
        Exception e1 = ExceptionHelper.Create(typeof(ArgumentNullException),
                                              "NO_CONTEXT_WCFCH0401",
                                              null,
                                              trace_,
                                              this,
                                              null,
                                              "WCF009003");

        if (trace_.EntryEnabled)
          trace_.throwBlock("BuildChannelListener<TChannel>(BindingContext)", e1, 1);
        throw e1;
      }

      if (!CanBuildChannelListener<TChannel>(context))
      {
        Exception e2 = ExceptionHelper.Create(typeof(ArgumentException),
                                              "INVALID_CHANNEL_TYPE_WCFCH0402",
                                              new Object[] { typeof(TChannel).Name },
                                              trace_,
                                              this);
        if (trace_.EntryEnabled)
          trace_.throwBlock("BuildChannelListener<TChannel>(BindingContext)", e2, 2);
        throw e2;
      }

      XmsChannelListener<TChannel> listener = new XmsChannelListener<TChannel>(this, context);
      
      IChannelListener<TChannel> retVal = listener;
      
      if (trace_.EntryEnabled)
      {
        trace_.Exit("BuildChannelListener<TChannel>(BindingContext)", retVal);
      }
      return retVal;
    }

    /// <summary>
    /// The method determines whether the binding element can build a channel 
    /// factory for a specific type of channel; specifically for Client.
    /// </summary>
    /// <typeparam name="TChannel">The channel type required as per the contract.</typeparam>
    /// <param name="context">
    /// The BindingContext class represents an ordered collection of all BindingElement
    /// objects, including the custom binding element.
    /// </param>
    /// <returns>True if a channel factory can be built for the TChannel supplied</returns>
    public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("CanBuildChannelFactory<TChannel>(BindingContext)", context);
      }

      // Clients get only one-way output channels or request-reply channels; session and duplex
      // shapes are refused.
      bool retVal = (typeof(TChannel) == typeof(IOutputChannel)) ||
                    (typeof(TChannel) == typeof(IRequestChannel));
      if (trace_.EntryEnabled)
      {
        trace_.Exit("CanBuildChannelFactory<TChannel>(BindingContext)", retVal);
      }
      return retVal;
    }

    /// <summary>
    /// The method determines whether the binding element can build a channel 
    /// listener for a specific type of channel; specifically for Server.
    /// </summary>
    /// <typeparam name="TChannel">The channel type required as per the contract.</typeparam>
    /// <param name="context">
    /// The BindingContext class represents an ordered collection of all BindingElement
    /// objects, including the custom binding element.
    /// </param>
    /// <returns>True if a channel listener can be built for the TChannel supplied</returns>
    public override bool CanBuildChannelListener<TChannel>(BindingContext context)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("CanBuildChannelListener<TChannel>(BindingContext)", context);
      }

      // On the service side, the listener shapes mirror the client side: input for one-way and
      // reply for request-reply.
      bool retVal = (typeof(TChannel) == typeof(IInputChannel)) ||
                    (typeof(TChannel) == typeof(IReplyChannel));

      if (trace_.EntryEnabled)
      {
        trace_.Exit("CanBuildChannelListener<TChannel>(BindingContext)", retVal);
      }
      return retVal;
    }
 
    /// <summary>
    /// The method returns a cloned instance of a binding element.
    /// </summary>
    /// <returns>Cloned instance of the current binding element</returns>
    public override BindingElement Clone()
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("Clone()");
      }

      BindingElement retVal = new SoapJmsIbmTransportBindingElement(this);
      
      if (trace_.EntryEnabled)
      {
        trace_.Exit("Clone()", retVal);
      }
      return retVal;
    }

    /// <summary>
    /// Implement the IPolicyExportExtension interface to 
    /// export the transport and addressing policy assertions.
    /// </summary>
    void IPolicyExportExtension.ExportPolicy(MetadataExporter exporter,PolicyConversionContext context)
    {

      if (trace_.EntryEnabled)
      {
        trace_.Entry("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)", exporter, context);
      }

      if (exporter == null) 
      {
        Exception e = ExceptionHelper.Create(typeof(ArgumentNullException),
                                             "NO_EXPORTER_WCFCH0403",
                                             null,
                                             trace_,
                                             this,
                                             null,
                                             "WCF009004");
        if (trace_.EntryEnabled)
          trace_.throwBlock("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)", e, 1);
        throw e;
      }

      if (context == null) 
      {
        Exception e = ExceptionHelper.Create(typeof(ArgumentNullException),
                                             "NO_CONTEXT_WCFCH0401",
                                             null,
                                             trace_,
                                             this,
                                             null,
                                             "WCF009005");
        if (trace_.EntryEnabled)
          trace_.throwBlock("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)", e, 2);
        throw e;
      }

      System.Collections.Generic.ICollection<XmlElement> assertionCollection = context.GetBindingAssertions();
      XmlDocument document = new XmlDocument();
      // This marker assertion identifies the transport in the exported policy.
      XmlElement assertion = document.CreateElement(XmsPolicyStrings.Prefix, XmsPolicyStrings.TransportAssertion, XmsPolicyStrings.XmsNamespace);
      assertionCollection.Add(assertion);

      bool implicitEncoder = false;
      MessageEncodingBindingElement messageEnocdingBE = context.BindingElements.Find<MessageEncodingBindingElement>();

      // Without an explicit encoder the binding uses the text encoder, so its policy is exported
      // on its behalf here. An encoder that is in the stack exports its own policy.
      if (messageEnocdingBE == null)
      {
        implicitEncoder = true;
        messageEnocdingBE = new TextMessageEncodingBindingElement();
      }
      
      if (implicitEncoder && (messageEnocdingBE is IPolicyExportExtension))
      {
        ((IPolicyExportExtension)(object)messageEnocdingBE).ExportPolicy(exporter, context);
      }

      // The addressing assertion follows the message version of the encoder actually in use,
      // either the found one or the implied text encoder.
      AddWSAddressingAssertion(context, messageEnocdingBE.MessageVersion.Addressing);
      
      if (trace_.EntryEnabled)
      {
        trace_.Exit("IPolicyExportExtension.ExportPolicy(MetadataExporter,PolicyConversionContext)");
      }
    }

    private static void AddWSAddressingAssertion(PolicyConversionContext context,
                                                AddressingVersion addressing)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("AddWSAddressingAssertion(PolicyConversionContext,AddressingVersion)", context, addressing);
      }

      XmlElement assertion = null;
      // Only WS-Addressing 1.0 and August 2004 produce an assertion. None adds nothing, and any
      // other version throws.
      if (addressing == AddressingVersion.WSAddressing10)
      {
        assertion = XmlDoc.CreateElement("wsaw", "UsingAddressing", "http://www.w3.org/2006/05/addressing/wsdl");
      }
      else if (addressing == AddressingVersion.WSAddressingAugust2004)
      {
        assertion = XmlDoc.CreateElement("wsap", "UsingAddressing", "http://schemas.xmlsoap.org/ws/2004/08/addressing/policy");
      }
      else if (addressing == AddressingVersion.None)
      {
        assertion = null;
      }
      else 
      {
        Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                                             "INVALID_ADDRESSING_WCFCH0404",
                                             new Object[] { addressing },
                                             trace_,
                                             null);
        if (trace_.EntryEnabled)
          trace_.throwBlock("AddWSAddressingAssertion(PolicyConversionContext,AddressingVersion)", e);
        throw e;
      }
      if (assertion != null)
      {
        context.GetBindingAssertions().Add(assertion);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("AddWSAddressingAssertion(PolicyConversionContext,AddressingVersion)");
      }
    }

    /// <summary>
    /// When the WSDLExporter object passed into the ExportContract method, 
    /// binding elements implement this method to modify generated WSDL types
    /// </summary>
    public void ExportContract(WsdlExporter exporter,
                               WsdlContractConversionContext context)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("ExportContract(WsdlExporter,WsdlContractConversionContext)", exporter, context);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("ExportContract(WsdlExporter,WsdlContractConversionContext)");
      }
    }
    
    /// <summary>
    /// When the WSDLExporter object passed into the ExportEndpoint method, 
    /// binding elements implement this method to modify generated WSDL types.
    /// </summary>
    public void ExportEndpoint(WsdlExporter exporter,
                               WsdlEndpointConversionContext context)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("ExportEndpoint(WsdlExporter,WsdlEndpointConversionContext)", exporter, context);
      }

      BindingElementCollection bec = context.Endpoint.Binding.CreateBindingElements();
      MessageEncodingBindingElement mebe = bec.Find<MessageEncodingBindingElement>();
      if (mebe == null)
      {
        // Use the default text encoder when a message encoder is not found
        mebe = new TextMessageEncodingBindingElement();
      }

      System.Web.Services.Description.SoapBinding sb = GetSoapBinding(context, exporter);
      if (sb != null)
      {
        // Marks the WSDL SOAP binding as using this transport rather than HTTP.
        sb.Transport = XmsPolicyStrings.XmsNamespace;
      }

      if (context.WsdlPort != null)
      {
        AddAddressToWsdlPort(context.WsdlPort, context.Endpoint.Address, mebe.MessageVersion.Addressing);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("ExportEndpoint(WsdlExporter,WsdlEndpointConversionContext)");
      }
    }

    private static void AddAddressToWsdlPort(System.Web.Services.Description.Port wsdlPort,
                                             EndpointAddress endpointAddress,
                                             AddressingVersion addressing)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("AddAddressToWsdlPort(WsdlNS.Port,EndpointAddress,AddressingVersion)", wsdlPort, endpointAddress, addressing);
      }

      // With no addressing there is no endpoint reference to publish, so the port gets no address
      // extension.
      if (addressing == AddressingVersion.None)
      {
        if (trace_.EntryEnabled)
        {
          trace_.Exit("AddAddressToWsdlPort(WsdlNS.Port,EndpointAddress,AddressingVersion)", 1);
        }
        return;
      }

      System.IO.MemoryStream ms = new System.IO.MemoryStream();
      XmlWriter writer = XmlWriter.Create(ms);
      // The endpoint address is written inside a temporary wrapper element that declares the
      // addressing namespace prefix. It is then read back, and only the first child, the endpoint
      // reference, is attached to the port.
      writer.WriteStartElement("temp");
      if (addressing == AddressingVersion.WSAddressing10)
      {
        writer.WriteAttributeString("xmlns", "wsa10", null, "http://www.w3.org/2005/08/addressing");
      }
      else if (addressing == AddressingVersion.WSAddressingAugust2004)
      {
        writer.WriteAttributeString("xmlns", "wsa", null, "http://schemas.xmlsoap.org/ws/2004/08/addressing");
      }
      else
      {
        Exception e = ExceptionHelper.Create(typeof(InvalidOperationException),
                                             "INVALID_ADDRESSING_WCFCH0404",
                                             new Object[] { addressing },
                                             trace_,
                                             null);
        if (trace_.EntryEnabled)
          trace_.throwBlock("AddAddressToWsdlPort(WsdlNS.Port,EndpointAddress,AddressingVersion)", e);
        throw e;
      }
      endpointAddress.WriteTo(addressing, writer);
      writer.WriteEndElement();
      writer.Flush();
      ms.Seek(0, System.IO.SeekOrigin.Begin);
      XmlReader reader = XmlReader.Create(ms);
      reader.MoveToContent();
      XmlElement element = (XmlElement)(XmlDoc.ReadNode(reader).ChildNodes[0]);
      wsdlPort.Extensions.Add(element);
      
      if (trace_.EntryEnabled)
      {
        trace_.Exit("AddAddressToWsdlPort(WsdlNS.Port,EndpointAddress,AddressingVersion)", 2);
      }
    }

    private static System.Web.Services.Description.SoapBinding GetSoapBinding(WsdlEndpointConversionContext endpointContext, WsdlExporter exporter)

    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("GetSoapBinding(WsdlEndpointConversionContext,WsdlExporter)", endpointContext, exporter);
      }

      System.Web.Services.Description.SoapBinding soapBinding = null;

      // A binding without a SOAP envelope has no SOAP binding extension. If the binding carries
      // more than one, the last one found is returned.
      foreach (object obj in endpointContext.WsdlBinding.Extensions)
      {
        if (obj is System.Web.Services.Description.SoapBinding)
        {
          soapBinding = (System.Web.Services.Description.SoapBinding)obj;
        }
      }
      if (trace_.EntryEnabled)
      {
        trace_.Exit("GetSoapBinding(WsdlEndpointConversionContext,WsdlExporter)", soapBinding, 2);
      }
      return soapBinding;
    }

    private static XmlDocument xmlDocument;
    private static XmlDocument XmlDoc
    {
      get
      {
        // The document is created lazily and shared by all instances without locking. Its name
        // table is pre-filled with the policy element names used in assertions.
        if (xmlDocument == null)
        {
          NameTable nt = new NameTable();
          nt.Add("Policy");
          nt.Add("All");
          nt.Add("ExactlyOne");
          nt.Add("PolicyURIs");
          nt.Add("Id");
          nt.Add("UsingAddressing");
          nt.Add("UsingAddressing");
          xmlDocument = new XmlDocument(nt);
        }
        return xmlDocument;
      }
    }
  }
}
