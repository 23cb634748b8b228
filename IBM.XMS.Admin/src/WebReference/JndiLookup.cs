namespace IBM.XMS.Admin.WebReference {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System;
    using System.ComponentModel;
    using System.Web.Services.Description;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="JndiLookupSoapBinding", Namespace="http://www.ibm.com/xmlns/prod/websphere/messaging/jndilookup")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Item[]))]
    public class JndiLookup : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public JndiLookup() {
            this.Url = "http://localhost:9080/SIBXJndiLookup/services/JndiLookup";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://www.ibm.com/xmlns/prod/websphere/messaging/jndilookup", ResponseNamespace="http://www.ibm.com/xmlns/prod/websphere/messaging/jndilookup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("lookupReturn", IsNullable=true)]
        public ReferenceObject lookup([System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)] [System.Xml.Serialization.XmlArrayItemAttribute("item", Namespace="http://xml.apache.org/xml-soap", IsNullable=false)] Item[] env, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] string name) {
            object[] results = this.Invoke("lookup", new object[] {
                        env,
                        name});
            return ((ReferenceObject)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult Beginlookup(Item[] env, string name, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("lookup", new object[] {
                        env,
                        name}, callback, asyncState);
        }
        
        /// <remarks/>
        public ReferenceObject Endlookup(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ReferenceObject)(results[0]));
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.apache.org/xml-soap")]
    public class Item {
        
        /// <remarks/>
        public object key;
        
        /// <remarks/>
        public object value;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ibm.com/xmlns/prod/websphere/messaging/jndilookup")]
    public class StringItem {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string key;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string value;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ibm.com/xmlns/prod/websphere/messaging/jndilookup")]
    public class ReferenceObject {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string className;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("items")]
        public StringItem[] properties;
    }
}
