using System;
using IBM.XMS.Util;

using IBM.XMS.Core.Impl;

namespace IBM.XMS.Core
{
  /// <summary>
  /// This class is used to create SelectionCriteria instances for use
  /// with the Iterator methods on the DestinationManager.
  /// </summary>
  public abstract class SelectionCriteriaFactory
  {
    // Our class name
    private const string MESSAGE_SELECTOR_FACTORY_CLASS = "IBM.XMS.Core.Impl.SelectionCriteriaFactoryImpl";

    //------------------------------------------------------------------------------
    // Standard tracing setup
    //------------------------------------------------------------------------------
    private static readonly TraceComponent tc =
      Tr.Register(
        typeof(SelectionCriteriaFactory),
        "XmsCore",
        "IBM.XMS.NLS.CWSIBMessages");

    /// <summary>
    /// Resolves message text from the same bundle the trace component is registered with, so the
    /// getter below can format the creation failure.
    /// </summary>
    private static NLSHelper nls = new NLSHelper(
      "IBM.XMS.NLS.CWSIBMessages");

    /// <summary>
    /// Set once by the static constructor; stays null if reflection failed, which the Instance
    /// getter treats as the failure signal.
    /// </summary>
    private static SelectionCriteriaFactory instance_ = null;
    /// <summary>
    /// Holds the reason creation failed so every later Instance call can report it instead of a
    /// type-initialization error.
    /// </summary>
    private static System.Exception createException_ = null;

    //------------------------------------------------------------------------------
    // Method: SelectionCriteriaFactory.CreateFactoryInstance
    //------------------------------------------------------------------------------
    /// <summary>
    ///  Class initialize method - create an instance of the selection criteria factory
    /// </summary>
    private static void CreateFactoryInstance()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateFactoryInstance");

      // The impl class is found by name at run time, so renaming or moving
      // SelectionCriteriaFactoryImpl breaks creation without a compile error.
      try
      {
        // Type.GetType with no assembly qualifier only searches the calling assembly and mscorlib;
        // if it returns null, CreateInstance throws and the catch records it.
        Type factoryClass = Type.GetType(MESSAGE_SELECTOR_FACTORY_CLASS);
        instance_ = (SelectionCriteriaFactory)Activator.CreateInstance(factoryClass);
      }
      catch (Exception e)
      {
        Tr.Error(tc, "UNABLE_TO_CREATE_FACTORY_CWSIB0001", e);
        // Rethrowing with "throw e" resets the stack trace; the static constructor catches it
        // anyway and keeps it in createException_.
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateFactoryInstance");
      }
    }

    /// <summary>
    /// Swallows the failure so the type still initializes; a throwing static constructor would make
    /// every later access fail with TypeInitializationException.
    /// </summary>
    static SelectionCriteriaFactory()
    {
      try
      {
        CreateFactoryInstance();
      }
      catch(Exception e)
      {
        createException_ = e;
      }
    }

    //------------------------------------------------------------------------------
    // Method: SelectionCriteriaFactory.getInstance
    //------------------------------------------------------------------------------
    /// <summary>
    /// Get a SelectionCriteriaFactory singleton.
    /// </summary>
    /// <returns>
    /// Return a SelectionCriteriaFactory
    /// </returns>
    //------------------------------------------------------------------------------
    public static SelectionCriteriaFactory Instance
    {
      get
      {
        // If the factory is not set up correctly then we
        // need to throw an exception.
        if(instance_ == null)
        {
          // The cause is passed as a message insert as well as the inner exception.
          string message = nls.FormatResString(
            "UNABLE_TO_CREATE_FACTORY_CWSIB0001", 
            createException_);
          throw new SIException(message,createException_);
        }

        return instance_;
      }
    }

    /// <summary>
    /// Create a SelectionCriteria with no filter string 
    /// and the Selector Domain set to SIMessage.
    /// </summary>
    public abstract ISelectionCriteria CreateSelectionCriteria();

    /// <summary>
    /// Create a SelectionCriteria with a discriminator
    /// and a SelectorString
    /// </summary>
    /// <param name="discriminator">
    /// The discriminator.
    /// </param>
    /// <param name="selectorString">
    /// The symbol-free selector string.
    /// </param>
    /// <param name="selectorDomain">
    /// The SelectorDomain.
    /// The SelectorDomain describes who will be apply the selector to 
    /// messages on the target.
    /// </param>
    /// <returns>
    /// A SelectionCriteria object.
    /// </returns>
    public abstract ISelectionCriteria 
      CreateSelectionCriteria(string discriminator, string selectorString, SelectorDomain selectorDomain);
  }
}
