using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;

using WsdlNS = System.Web.Services.Description;

namespace IBM.XMS.WCF
{
  /// <summary>
  ///  This class is part of the WCF metadata subsystem.
  /// </summary>
  ///
  ///<remarks>
  /// This class plugs into the WCF metadata subsystem to achieve the following:
  /// -- On the import of policy, add this transport's binding element to the
  ///    binding when the policy carries this transport's binding assertion.
  /// -- On the import of an endpoint that uses this transport, read the
  ///    endpoint address from the WSDL port.
  ///</remarks>
  internal class SoapJmsIbmTransportBindingElementImporter :
    IPolicyImportExtension, IWsdlImportExtension
  {
    /// <summary>
    /// One shared trace helper serves all instances of the importer.
    /// </summary>
    private static readonly TraceHelper trace_ = new TraceHelper(typeof(SoapJmsIbmTransportBindingElementImporter));

    /// <summary>
    /// Constructor - note no arguments
    /// </summary>
    public SoapJmsIbmTransportBindingElementImporter()
    {
      if (trace_.EntryEnabled) trace_.Entry("<init>SoapJmsIbmTransportBindingElementImporter()");
      if (trace_.EntryEnabled) trace_.Exit("<init>SoapJmsIbmTransportBindingElementImporter()");
    }

    #region IPolicyImportExtension Members

    /// <summary>
    /// Validates the parameters and then adds this transport's binding element
    /// when the binding assertions hold this transport's assertion.
    /// </summary>
    /// <param name="importer">An <see cref="MetadataImporter"/> instance used to facilitate the import.</param>
    /// <param name="context">A <see cref="PolicyConversionContext"/> used to import policy assertions.</param>
    void IPolicyImportExtension.ImportPolicy(MetadataImporter importer, PolicyConversionContext context)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("IPolicyImportExtension.ImportPolicy(MetadataImporter,PolicyConversionContext)",
          importer, context);

      // Both importer and context are mandatory.  This is an Adapter pattern existance requirement.
      if (importer == null)
      {
        // A null importer fails at once with an ArgumentNullException, before any assertion is
        // touched.
        Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
          WCFCHMessages.NO_IMPORTER_WCFCH0405, null, trace_, this, null, "WCF010001");
        if (trace_.EntryEnabled)
          trace_.throwBlock("IPolicyImportExtension.ImportPolicy(MetadataImporter,PolicyConversionContext)", ex, 1);
        throw ex;
      }
      if (context == null)
      {
        Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
          WCFCHMessages.NO_CONTEXT_WCFCH0401, null, trace_, this, null, "WCF010002");
        if (trace_.EntryEnabled)
          trace_.throwBlock("IPolicyImportExtension.ImportPolicy(MetadataImporter,PolicyConversionContext)", ex, 2);
        throw ex;
      }

      // Execution starts, go create the imported Binding.
      SoapJmsIbmTransportBindingElement importedBinding = null;

      PolicyAssertionCollection bindingAssertions = context.GetBindingAssertions();
      // Remove both finds the assertion and takes it out of the collection. This marks the
      // assertion as handled, so the importer does not report it as unrecognised. Only an element
      // named "ibmxms" in this namespace matches.
      XmlElement bindingStyle = bindingAssertions.Remove(XmsPolicyStrings.TransportAssertion, XmsPolicyStrings.XmsNamespace);
      if (bindingStyle != null)
      {
        // The new element carries only its own defaults. None of the configured sizes, connection
        // mode or call limits are read from the policy.
        importedBinding = new SoapJmsIbmTransportBindingElement();
      }
      if (importedBinding != null)
      {
        // The element is added only when the assertion was found. Otherwise the binding elements
        // are left unchanged, so other transports can still claim the binding.
        context.BindingElements.Add(importedBinding);
      }

      if (trace_.EntryEnabled) trace_.Exit("IPolicyImportExtension.ImportPolicy(MetadataImporter,PolicyConversionContext)");
    }

    #endregion

    #region IWsdlImportExtension Members

    /// <summary>
    /// Called before the WSDL documents are imported; nothing needs to be done here.
    /// </summary>
    /// <param name="wsdlDocuments">A <see cref="ServiceDescriptionCollection"/> containing the WSDL documents being imported.</param>
    /// <param name="xmlSchemas">A <see cref="XmlSchemaSet"/> containing the XML schemas being imported.</param>
    /// <param name="policy">An <see cref="ICollection{XmlElement}"/> containing the policy assertions from the policy section of the WSDL documents being imported.</param>
    public void BeforeImport(ServiceDescriptionCollection wsdlDocuments, XmlSchemaSet xmlSchemas,
                             ICollection<XmlElement> policy)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("BeforeImport(WsdlNS.ServiceDescriptionCollection,System.Xml.Schema.XmlSchemaSet,ICollection<XmlElement>)",
          wsdlDocuments, xmlSchemas, policy);
      // We do not need to do anything...
      if (trace_.EntryEnabled)
        trace_.Exit("BeforeImport(WsdlNS.ServiceDescriptionCollection,System.Xml.Schema.XmlSchemaSet,ICollection<XmlElement>)");
    }

    /// <summary>
    /// Called when a contract is imported; nothing needs to be done here.
    /// </summary>
    /// <param name="importer">A <see cref="WsdlImporter"/> instance used to facilitate the import.</param>
    /// <param name="context">A <see cref="WsdlContractConversionContext"/> instance containing WSDL contract conversion context.</param>
    public void ImportContract(WsdlImporter importer, WsdlContractConversionContext context)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("ImportContract(WsdlImporter,WsdlContractConversionContext)",
          importer, context);
      // We do not need to do anything...
      if (trace_.EntryEnabled) trace_.Exit("ImportContract(WsdlImporter,WsdlContractConversionContext)");
    }

    /// <summary>
    /// Validates the parameters and, when the endpoint uses this transport,
    /// imports the endpoint address.
    /// </summary>
    /// <param name="importer">A <see cref="WsdlImporter"/> instance used to facilitate the import.</param>
    /// <param name="context">A <see cref="WsdlEndpointConversionContext"/> instance containing WSDL endpoint conversion context.</param>
    public void ImportEndpoint(WsdlImporter importer, WsdlEndpointConversionContext context)
    {
      if (trace_.EntryEnabled)
        trace_.Entry("ImportEndpoint(WsdlImporter,WsdlEndpointConversionContext)",
          importer, context);

      // context is mandatory
      if (context == null)
      {
        // Unlike ImportPolicy, this method does not check the importer for null. Only the context
        // is required.
        Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
          WCFCHMessages.NO_CONTEXT_WCFCH0401, null, trace_, this, null, "WCF010003");
        if (trace_.EntryEnabled)
          trace_.throwBlock("ImportEndpoint(WsdlImporter,WsdlEndpointConversionContext)", ex, 1);
        throw ex;
      }

      // check the Endpoint and its Binding are OK here
      if (context.Endpoint.Binding == null)
      {
        // A missing binding is reported as an ArgumentNullException, even though the context
        // argument itself is not null.
        Exception ex = ExceptionHelper.Create(typeof(ArgumentNullException),
          WCFCHMessages.NO_ENDPOINT_BINDING_WCFCH0406, null, trace_, this, null, "WCF010004");
        if (trace_.EntryEnabled)
          trace_.throwBlock("ImportEndpoint(WsdlImporter,WsdlEndpointConversionContext)", ex, 2);
        throw ex;
      }

      // A fresh set of elements is created from the binding only so the transport can be inspected
      // here. That set is not stored back.
      BindingElementCollection bindingele = context.Endpoint.Binding.CreateBindingElements();
      TransportBindingElement transportele = bindingele.Find<TransportBindingElement>();

      // If this really is our transport, then ...
      if (transportele is SoapJmsIbmTransportBindingElement)
      {
        // mark this endpoint address
        ImportAddress(context);
      }
      if (trace_.EntryEnabled) trace_.Exit("ImportEndpoint(WsdlImporter,WsdlEndpointConversionContext)");
    }

    /// <summary>
    /// This method reads the WS-Addressing endpoint reference, or else the SOAP address,
    /// from the WSDL port and sets it as the address of the endpoint.
    /// </summary>
    /// <param name="context">The WSDL endpoint conversion context holding the port and the endpoint.</param>
    private void ImportAddress(WsdlEndpointConversionContext context)
    {
      if (trace_.EntryEnabled) trace_.Entry("ImportAddress(WsdlEndpointConversionContext)",
        context);

      EndpointAddress endptadr = null;

      if (context.WsdlPort != null)
      {
        // All three address forms are looked up on the port. They are then applied in priority
        // order, with each later assignment replacing an earlier one.
        XmlElement newAddressEl = context.WsdlPort.Extensions.Find("EndpointReference",
                                       "http://www.w3.org/2005/08/addressing");
        XmlElement oldAddressEl = context.WsdlPort.Extensions.Find("EndpointReference",
                                       "http://schemas.xmlsoap.org/ws/2004/08/addressing");
        SoapAddressBinding addressBinding = (SoapAddressBinding)context.WsdlPort.Extensions.Find(typeof(SoapAddressBinding));

        if (newAddressEl != null)
        {
          endptadr = EndpointAddress.ReadFrom(System.ServiceModel.Channels.AddressingVersion.WSAddressing10, new XmlNodeReader(newAddressEl));
        }

        // If both reference forms are present, the August 2004 reference is read last, so it
        // replaces the 2005 one. The plain SOAP address is used only when there is no August 2004
        // reference.
        if (oldAddressEl != null)
        {
          endptadr = EndpointAddress.ReadFrom(System.ServiceModel.Channels.AddressingVersion.WSAddressingAugust2004, new XmlNodeReader(oldAddressEl));
        }
        else if (addressBinding != null)
        {
          // With only a soap:address, the endpoint gets a bare URI with no headers or identity.
          endptadr = new EndpointAddress(addressBinding.Location);
        }
      }

      if (endptadr != null)
      {
        // If the port is null or carries none of the three forms, the endpoint keeps the address
        // it already has.
        context.Endpoint.Address = endptadr;
      }

      if (trace_.EntryEnabled) trace_.Exit("ImportAddress(WsdlEndpointConversionContext)");
    }
    #endregion
  }
}
