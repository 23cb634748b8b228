using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace IBM.XMS.WCF
{
  /// <summary>
  /// Used to notify interested parties that
  /// a binding element deeper in the custom
  /// binding stack requires a transactional
  /// context.
  /// </summary>
  public class AdditionalBindingParameters
  {
    private static readonly TraceHelper trace_ = new TraceHelper(typeof(AdditionalBindingParameters));

    // Whether a transactional context is required.
    private bool transacted_ = false;

    /// <summary>
    /// Gets or sets the value of the Transacted field
    /// </summary>
    public bool Transacted
    {
      get { return transacted_; }
      set { transacted_ = value; }
    }
  }

  /// <summary>
  /// Dispatches requests to a WCF service implementation, ensuring that they are processed within
  /// a transactional scope. The 'AssuredDeliveryAttribute' may only be applied to WCF service
  /// contract implementations, where the service has been deployed using binding
  /// 'SoapJmsIbmTransportBinding'. If the processing of the request fails, the failure is
  /// reported to the local transaction infrastructure.
  /// </summary>
  public class AssuredDeliveryAttribute : Attribute, IServiceBehavior, IOperationBehavior, IOperationInvoker, IErrorHandler
  {
    private static readonly TraceHelper trace_ = new TraceHelper(typeof(AssuredDeliveryAttribute));

    // A reference to the invoker object, to which operational calls will
    // be redirected to.
    private IOperationInvoker invoker_;

    /// <summary>
    /// Keep track of the listener associated with this service, so that we can extract the
    /// transport information associated with the incoming message. This will be set in the
    /// ApplyDispatchBehavior(OperationDescription, DispatchOperation) method when the service
    /// is deployed.
    /// </summary>
    private IChannelListener listener_ = null;


    /// <summary>
    /// Used when the attribute is declared on a service or added as an operation behavior; this
    /// instance never wraps an invoker.
    /// </summary>
    public AssuredDeliveryAttribute()
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("<init>AssuredDeliveryAttribute()");
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("<init>AssuredDeliveryAttribute()");
      }
    }


    public void AddBindingParameters(ServiceDescription serviceDescription,
      ServiceHostBase serviceHostBase,
      Collection<ServiceEndpoint> endpoints,
      BindingParameterCollection bindingParameters)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("AddBindingParameters(ServiceDescription,ServiceHostBase,Collection<ServiceEndpoint>,BindingParameterCollection)"
          , serviceDescription, serviceHostBase, endpoints, bindingParameters);
      }

      // Notify other interested parties that a transaction context
      // will be required. In this particular implementation, place
      // an instance of an object in the binding parameters collection.
      // The underlying implementation may then check for the existence
      // of this object later on.
      AdditionalBindingParameters abp = new AdditionalBindingParameters();
      // A fresh instance is added for each call, so the collection may hold several; a check for
      // presence works the same whichever one is found.
      abp.Transacted = true;

      bindingParameters.Add(abp);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("AddBindingParameters(ServiceDescription,ServiceHostBase,Collection<ServiceEndpoint>,BindingParameterCollection)");
      }
    }


    /// <summary>
    /// Apply to dispatch instances on this service endpoint. For every endpoint whose
    /// custom binding contains a SoapJmsIbmTransportBindingElement, a new instance of this
    /// attribute is added to the behaviors of each of the endpoint's operations.
    /// </summary>
    /// <param name="serviceDescription">The ServiceDescription</param>
    /// <param name="host">The Hosting object</param>
    public void ApplyDispatchBehavior(
      ServiceDescription serviceDescription,
      ServiceHostBase host)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("ApplyDispatchBehavior(ServiceDescription,ServiceHostBase)", serviceDescription, host);
      }

      // For each service endpoint, check to see if the endpoint has a binding element of type
      // SoapJmsIbmTransportBindingElement in the CustomBinding. If the condition is
      // satisfied then update the operations associated with this endpoint to use this
      // attribute type.
      foreach (ServiceEndpoint endpoint in serviceDescription.Endpoints)
      {
        // Only custom bindings are inspected; an endpoint on any other binding type keeps its
        // operations unchanged, even if its transport would match.
        if (endpoint.Binding is CustomBinding)
        {
          CustomBinding customBinding = (CustomBinding)endpoint.Binding;
          SoapJmsIbmTransportBindingElement transportBindingElement = customBinding.Elements.Find<SoapJmsIbmTransportBindingElement>();

          if (transportBindingElement != null)
          {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
              // Each new attribute is built with the parameterless constructor, so its invoker is
              // not set until ApplyDispatchBehavior(OperationDescription, DispatchOperation) runs
              // on it and installs a wrapping instance.
              if (operation.Behaviors.Find<AssuredDeliveryAttribute>() == null)
                operation.Behaviors.Add(new AssuredDeliveryAttribute());
            }
          }
        }
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("ApplyDispatchBehavior(ServiceDescription,ServiceHostBase)");
      }
    }


    public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("Validate(ServiceDescription,ServiceHostBase)"
          , serviceDescription, serviceHostBase);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("Validate(ServiceDescription,ServiceHostBase)");
      }
    }


    public void AddBindingParameters(OperationDescription description,
      BindingParameterCollection bindingParameters)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("AddBindingParameters(OperationDescription,BindingParameterCollection)"
          , description, bindingParameters);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("AddBindingParameters(OperationDescription,BindingParameterCollection)");
      }
    }


    /// <summary>
    /// Applies a service-side behavior for a given operation description. This implementation
    /// wraps the invoker of the DispatchOperation, records the channel listener and registers
    /// this instance as an error handler of the channel dispatcher.
    /// </summary>
    /// <param name="description">The OperationDescription</param>
    /// <param name="op">The DispatchOperation Object</param>
    public void ApplyDispatchBehavior(OperationDescription description,
      DispatchOperation op)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("ApplyDispatchBehavior(OperationDescription,DispatchOperation)"
          , description, op);
      }

      // Wrap the invoker associated with the target operation. Operations in the
      // WCF pipeline are called in the correct order, but the synchronous handling
      // of the method calls means that any transaction information associated with
      // the invocation chain needs to be propogated back up the chain synchronously
      // by the invocation code. This would mean updating all code that might wish to
      // use this attribute with knowledge of it. Instead, we can "wrap" the invoker
      // associated with the operation and hook into the relevant method calls to manage
      // the transaction lifecycle. Note that we cannot wrap the invokers until we have
      // had a chance to inspect all the behaviors associated with the endpoint. This is
      // because we may need to add the AssuredDelivery attribute in the case of discovering
      // an endpoint with SoapJmsIbmTransportBinding (this is performed in the method
      // ApplyDispatchBehavior(ServiceDescription, ServiceHostBase), which is called prior to
      // ApplyDispatchBehavior(OperationDescription, DispatchOperation).
      IOperationInvoker transactionalInvoker = op.Invoker;
      // The replacement instance forwards every call to the invoker it wraps, so invoker_ must be
      // set before any of the IOperationInvoker members are used; this attribute instance itself
      // keeps a null invoker_.
      op.Invoker = new AssuredDeliveryAttribute(transactionalInvoker);

      // Fault handling (register this instance as an error handler)
      listener_ = op.Parent.ChannelDispatcher.Listener;

      if (trace_.DebugEnabled)
      {
        trace_.Debug("listener = " + (listener_ == null ? "null" : "not-null"), listener_);
      }

      // One channel dispatcher serves many operations, so without the check the same handler would
      // be registered once per operation and report each failure several times.
      if (!op.Parent.ChannelDispatcher.ErrorHandlers.Contains(this))
        op.Parent.ChannelDispatcher.ErrorHandlers.Add(this);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("ApplyDispatchBehavior(OperationDescription,DispatchOperation)");
      }
    }


    public void ApplyClientBehavior(OperationDescription description,
      ClientOperation op)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("ApplyClientBehavior(OperationDescription,ClientOperation)"
          , description, op);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("ApplyClientBehavior(OperationDescription,ClientOperation)");
      }
    }


    public void Validate(OperationDescription description)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("Validate(OperationDescription)"
          , description);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("Validate(OperationDescription)");
      }
    }


    /// <summary>
    /// Used only to wrap an existing invoker during dispatch setup; the wrapping instance is what
    /// the dispatcher calls for each message.
    /// </summary>
    public AssuredDeliveryAttribute(IOperationInvoker invoker)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("<init>AssuredDeliveryAttribute(IOperationInvoker)"
          , invoker);
      }

      invoker_ = invoker;

      if (trace_.EntryEnabled)
      {
        trace_.Exit("<init>AssuredDeliveryAttribute(IOperationInvoker)");
      }
    }


    public object[]  AllocateInputs()
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("AllocateInputs()");
      }

      Object[] ret = invoker_.AllocateInputs();

      if (trace_.EntryEnabled)
      {
        trace_.Exit("AllocateInputs()", ret);
      }

      return ret;
    }


    public object Invoke(object instance, 
      object[] inputs, 
      out object[] outputs)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("Invoke(object,object [ ],out object [ ])"
          , instance, inputs, "outputs : out");
      }

      Object returnOb = null;

      // Signal the local transaction manager framework that this
      // operation has just received a message on which to act.
      LocalTransactionNotifications.UpdateTransactionState(
        LocalTransactionNotifications.StateNotification.OPERATION_INVOKE_START,
        OperationContext.Current, null);

      // Invoke the inner invoker instance (semantically
      // equivalent to the base.Invoke method)
      returnOb = this.invoker_.Invoke(instance, inputs, out outputs);

      // Signal the local transaction manager framework that it is OK
      // to finalise the scope that passed to this operation. Delegate
      // the responsiblity of rollback to something else.
      LocalTransactionNotifications.UpdateTransactionState(
        LocalTransactionNotifications.StateNotification.OPERATION_OK,
        OperationContext.Current, null);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("Invoke(object,object [ ],out object [ ])", returnOb);
      }

      return returnOb;
    }

    
    public IAsyncResult InvokeBegin(object instance,
                                    object[] inputs,
                                    AsyncCallback callback,
                                    object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("InvokeBegin(object,object [ ],AsyncCallback,object)"
          , instance, inputs, callback, state);
      }

      // Signal the local transaction manager framework that this
      // operation has just received a message on which to act.
      LocalTransactionNotifications.UpdateTransactionState(
        LocalTransactionNotifications.StateNotification.OPERATION_INVOKE_START,
        OperationContext.Current, null);

      IAsyncResult ret = invoker_.InvokeBegin(instance, inputs, callback, state);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("InvokeBegin(object,object [ ],AsyncCallback,object)", ret);
      }

      return ret;
    }


    public object InvokeEnd(object instance, 
      out object[] outputs, 
      IAsyncResult result)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("InvokeEnd(object,out object [ ],IAsyncResult)"
          , instance, "outputs : out", result);
      }

      // As in Invoke, an exception from the inner call skips the success notice.
      Object returnOb = invoker_.InvokeEnd(instance, out outputs, result);

      // Signal the local transaction manager framework that it is OK
      // to finalise the scope that passed to this operation. Delegate
      // the responsiblity of rollback to something else.
      LocalTransactionNotifications.UpdateTransactionState(
        LocalTransactionNotifications.StateNotification.OPERATION_OK,
        OperationContext.Current, null);

 
      if (trace_.EntryEnabled)
      {
        trace_.Exit("InvokeEnd(object,out object [ ],IAsyncResult)", returnOb);
      }

      return returnOb;
    }


    public bool IsSynchronous
    {
      get
      {
        return invoker_.IsSynchronous;
      }
    }


    public bool HandleError(Exception e)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("HandleError(Exception)", e);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("HandleError(Exception)", false);
      }

      // Returning false tells WCF the error was not fully handled, so normal error processing
      // continues after this handler.
      return false;
    }


    public void ProvideFault(Exception error,
      MessageVersion version,
      ref Message fault)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("ProvideFault(Exception,MessageVersion,ref Message)"
          , error, version, fault);
      }

      // Signal the local transaction manager framework that
      // the operation has failed.
      LocalTransactionNotifications.UpdateTransactionState(
        LocalTransactionNotifications.StateNotification.OPERATION_FAILED,
        OperationContext.Current, listener_);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("ProvideFault(Exception,MessageVersion,ref Message)");
      }
    }
  }
}
