using IBM.XMS.Util;

namespace IBM.XMS.Core.Impl
{
  /// <summary>
  /// This class is used to create SelectionCriteria instances for use
  /// with the Iterator methods on the DestinationManager.
  /// </summary>
  class SelectionCriteriaFactoryImpl : SelectionCriteriaFactory
  {
    //------------------------------------------------------------------------------
    // Standard tracing setup
    //------------------------------------------------------------------------------
    private static readonly TraceComponent tc =
      Tr.Register(
        typeof(SelectionCriteriaFactoryImpl), 
        TraceConstants.MSG_GROUP, 
        TraceConstants.MSG_BUNDLE);

    static SelectionCriteriaFactoryImpl()
    {
      // Writes an identity string to debug trace once, when the type initializes.
      if(tc.DebugEnabled) Tr.Debug(
        tc, 
        "@(#)clients/dotnetclient/src/code/Core/Impl/SelectionCriteriaFactoryImpl.cs, netClient, nn200, nn200-L140304 1.6.1.1");
    }

    //------------------------------------------------------------------------------
    // Method: SelectionCriteriaFactory.CreateSelectionCriteria
    //------------------------------------------------------------------------------
    /// <summary>
    /// Create a SelectionCriteria object
    /// </summary>
    /// <returns>
    /// A SelectionCriteria object with an empty SelectorString and a
    /// SelectorDomain of SI_MESSAGE
    /// </returns>
    //------------------------------------------------------------------------------
    public override ISelectionCriteria CreateSelectionCriteria()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateSelectionCriteria");

      // No discriminator and an empty selector string, not null; SelectorAsString then gives the
      // domain name and a colon.
      ISelectionCriteria result = new SelectionCriteriaImpl(
        null,
        "",
        SelectorDomain.SIMessage);

      if (tc.EntryEnabled) Tr.Exit(tc, "CreateSelectionCriteria", result);

      return result;
    }

    //------------------------------------------------------------------------------
    // Method: SelectionCriteriaFactory.CreateSelectionCriteria
    //------------------------------------------------------------------------------
    /// <summary>
    /// Create a SelectionCriteria with a given SelectorString and
    /// SelectorDomain
    /// </summary>
    /// <param name="discriminator">
    /// The discriminator for the SelectionCriteria
    /// </param>
    /// <param name="selectorString">
    /// The SelectorString for the SelectionCriteria
    /// </param>
    /// <param name="selectorDomain">
    /// The SelectorDomain for the SelectionCriteria
    /// </param>
    /// <returns>
    /// The newly created SelectionCriteria
    /// </returns>
    //------------------------------------------------------------------------------
    public override ISelectionCriteria CreateSelectionCriteria(
      string discriminator,
      string selectorString,
      SelectorDomain selectorDomain)
    {
      // The discriminator is not traced on entry.
      if (tc.EntryEnabled) Tr.Entry(
        tc,
        "CreateSelectionCriteria",
        new object[2] {selectorString,selectorDomain});

      // Arguments are stored as given, with no validation or syntax check of the selector.
      ISelectionCriteria result = 
        new SelectionCriteriaImpl(discriminator,selectorString,selectorDomain);

      if (tc.EntryEnabled) Tr.Exit(tc, "CreateSelectionCriteria", result);

      return result;
    }
  }
}
