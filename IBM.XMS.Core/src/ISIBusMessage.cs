using System;
using System.Collections;

namespace IBM.XMS.Core
{
  /// <summary>
  /// Interface SIBusMessage - an element in a message.
  /// 
  /// The SIBusMessage interface defines the getter and setter methods for
  /// each field that the bus requires to successfully deliver and process
  /// a message.
  /// 
  /// A user may also set user defined properties on the message by
  /// calling setProperty.
  /// </summary>
  /// 
  public interface ISIBusMessage
  {
    // ---------------------------------------------
    // A List defining the ForwardRoutingPath of the message
    // ---------------------------------------------
    IList ForwardRoutingPath
    {
      // Untyped IList; element types are not enforced by this interface.
      get;
      set;
    }

    // ------------------------------------------------------
    // A List defining the ReverseRoutingPath of the message
    // ------------------------------------------------------
    IList ReverseRoutingPath
    {
      get;
      set;
    }

    // ------------------------------------------------
    // a charset defining the discriminator of the message
    // ------------------------------------------------
    string Discriminator
    {
      get;
      set;
    }

    // -------------------------------
    // An integer defining the priority
    // -------------------------------
    int Priority
    {
      // Plain int with no range enforced; IDestinationConfiguration documents 0-9 for its default
      // priority.
      get;
      set;
    }

    // --------------------------------------------
    // The  Reliability of the message
    // (LowRestart|HighRestart|LowMemory|NoLoss)
    // --------------------------------------------
    Reliability Reliability
    {
      get;
      set;
    }

    // --------------------------------------------
    // The TimeToLive of the message
    // --------------------------------------------
    long TimeToLive
    {
      // Unit and the meaning of zero are not fixed by this interface.
      get;
      set;
    }

    // ---------------------------------------------
    // The RemainingTimeToLive of the message
    // ---------------------------------------------
    long RemainingTimeToLive
    {
      // Settable separately from TimeToLive; nothing here keeps the two in step.
      get;
      set;
    }

    // ------------------------------------------------
    // A charset defining the replyDiscriminator
    // ------------------------------------------------
    string ReplyDiscriminator
    {
      get;
      set;
    }

    // -------------------------------------------
    // An integer defining the replyPriority
    // -------------------------------------------
    int ReplyPriority
    {
      get;
      set;
    }

    // ------------------------------------------------
    // An integer defining the replyReliability
    // (LowRestart|HighRestart|LowMemory|NoLoss)
    // ------------------------------------------------
    Reliability ReplyReliability
    {
      get;
      set;
    }

    // ------------------------------------------------
    // A sint64 defining the replyTimeToLive
    // ------------------------------------------------
    long ReplyTimeToLive
    {
      get;
      set;
    }

    /// <summary>
    /// Returns the unique message handle for the message.
    /// This handle cannot be set or otherwise edited - it is not controlled by the client application.
    /// </summary>
    SIMessageHandle MessageHandle
    {
      // Read-only to clients; the handle is used to lock, unlock, read and delete sets.
      get;
    }

    /// <summary>
    /// Clear the reply fields eg reverse routing path and reply reliability etc...
    /// </summary>
    void ClearReplyFields();


    // -------------------------------
    // Get the SystemMessageId
    // -------------------------------
    String SystemMessageId
    {
      get;
    }

    // -------------------------------
    // Get the ExceptionReason_
    // -------------------------------
    int ExceptionReason
    {
      // Only a getter on the message; SIException and SIErrorException give 1 by default.
      get;
    }

    // -------------------------------
    // Get the Exception Inserts
    // -------------------------------
    String[] ExceptionInserts
    {
      get;
    }

    // -------------------------------
    // Get the ExceptionTimestamp
    // -------------------------------
    long ExceptionTimestamp
    {
      get;
    }

    // -------------------------------
    // Get the ExceptionProblemDestination
    // -------------------------------
    String ExceptionProblemDestination
    {
      get;
    }

    // --------------------------------------------
    // A Feedback byte to specify ReportExpiry
    // --------------------------------------------
    byte ReportExpiry
    {
      // Each Report byte has an IsPresent flag and an Unset method, so absent and a set value are
      // distinct states; only IsPresent shows which one the getter reflects.
      get;
      set;
    }

    // -------------------------------------
    // A boolean to indicate if ReportExpiry
    // option is present
    // 
    // -------------------------------------
    bool IsReportExpiryPresent
    {
      // False after UnsetReportExpiry; the getter alone cannot show absence.
      get;
    }

    // -------------------------------------
    // Remove the ReportExpiry from the message
    // -------------------------------------
    void UnsetReportExpiry();

    // --------------------------------------------
    // A Feedback byte to specify ReportException
    // --------------------------------------------
    byte ReportException
    {
      get;
      set;
    }

    // -------------------------------------
    // A boolean to indicate if ReportException
    // -------------------------------------
    bool IsReportExceptionPresent
    {
      get;
    }

    // -------------------------------------
    // Remove the ReportException from the message
    // -------------------------------------
    void UnsetReportException();

    // --------------------------------------------
    // A Feedback byte to specify ReportCOD
    // --------------------------------------------
    byte ReportCOD
    {
      get;
      set;
    }

    // ---------------------------------
    // A boolean to indicate if ReportCOD
    // is present
    // ---------------------------------
    bool IsReportCODPresent
    {
      get;
    }

    // -------------------------------
    // Remove the ReportCOD from the message
    // -------------------------------
    void UnsetReportCOD();

    // --------------------------------------------
    // A Feedback byte to specify ReportCOA
    // --------------------------------------------
    byte ReportCOA
    {
      get;
      set;
    }

    // ---------------------------------
    // A boolean to indicate if ReportCOA
    // is present
    // ---------------------------------
    bool IsReportCOAPresent
    {
      get;
    }

    // -------------------------------
    // Remove the ReportCOA from the message
    // -------------------------------
    void UnsetReportCOA();

    // --------------------------------------------
    // A Feedback bool to specify ReportPAN
    // --------------------------------------------
    bool ReportPAN
    {
      // Unlike the byte reports, these bools have no presence flag or Unset, so false cannot be
      // told apart from never set.
      get;
      set;
    }

    // --------------------------------------------
    // A Feedback bool to specify ReportNAN
    // --------------------------------------------
    bool ReportNAN
    {
      get;
      set;
    }

    // --------------------------------------------
    // A Feedback bool to specify ReportPassMsgId
    // --------------------------------------------
    bool ReportPassMsgId
    {
      get;
      set;
    }

    // --------------------------------------------
    // A Feedback bool to specify ReportPassCorrelId
    // --------------------------------------------
    bool ReportPassCorrelId
    {
      get;
      set;
    }

    // --------------------------------------------
    // A Feedback bool to specify ReportDiscardMsg
    // --------------------------------------------
    bool ReportDiscardMsg
    {
      // In the WMQ protocol, Disposition.Discard corresponds to this discard report option.
      get;
      set;
    }

    // --------------------------------------------
    // Get/Set ReportFeedback - if the property is not 
    // present return 0
    // --------------------------------------------
    int ReportFeedback
    {
      // Gives 0 when absent, so a stored 0 and no feedback read the same; use
      // IsReportFeedbackPresent to tell them apart.
      get;
      set;
    }

    // -------------------------------
    // a boolean to indicate if ReportFeedback
    // is present
    // -------------------------------
    bool IsReportFeedbackPresent
    {
      get;
    }

    // -------------------------------
    // Remove the ReportFeedback from the message
    // -------------------------------
    void UnsetReportFeedback();
  }
}
