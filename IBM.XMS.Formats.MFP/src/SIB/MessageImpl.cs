using System.Collections;

namespace IBM.XMS.Formats.MFP.SIB
{
  /// <summary>
  /// This class is the base class of all the Message Classes.
  /// </summary>
   
  internal abstract class MessageImpl
  {
    /// <summary>
    /// One static list shared by every message; adding to it changes it for all of them.
    /// </summary>
    internal  static  IList EmptyList_ = new ArrayList ();
    protected JsMsgObject jmo_;

    protected internal virtual void UpdateDataFields()
    {
    }
    protected internal virtual void ClearPartCaches()
    {
    }

    protected virtual int GuessApproxLength 
    {
      get 
      {
        return 0;
      }
    }

    protected JsMsgObject Jmo {
      get {
        return jmo_;
      }
      // Setting also links the object back to this message, so null is not accepted.
      set {
        jmo_ = value;
        jmo_.Message = this;
      }
    }
   }
}
