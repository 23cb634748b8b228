using System.Diagnostics;
using System.ServiceModel;
using System.CodeDom.Compiler;


[GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://IBM.XMS.WCF.samples", ConfigurationName="IWMQSampleContract")]
public interface IWMQSampleContract {
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://IBM.XMS.WCF.samples/IWMQSampleContract/printString")]
    void printString(string text);
}

[DebuggerStepThroughAttribute()]
[GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
public class WMQSampleContractClient : System.ServiceModel.ClientBase<IWMQSampleContract>, IWMQSampleContract {
    
    public WMQSampleContractClient() {
    }
    
    public WMQSampleContractClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }
    
    public WMQSampleContractClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public WMQSampleContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public WMQSampleContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }
    
    public void printString(string text) {
        base.Channel.printString(text);
    }
}
