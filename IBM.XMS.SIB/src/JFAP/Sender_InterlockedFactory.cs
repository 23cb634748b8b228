/*
 * Hands out ISender objects: one shared factory instance, reached through Instance, wraps each
 * given IConnection in a Sender_Interlocked.
 */
using IBM.XMS.Comms;

namespace IBM.XMS.SIB.JFAP
{
  /// <summary>This factory creates Sender_Interlocked objects.</summary>
  class Sender_InterlockedFactory : ISenderFactory
  {
    private static Sender_InterlockedFactory instance_ = new Sender_InterlockedFactory();

    public static Sender_InterlockedFactory Instance
    {
      get
      {
        return Sender_InterlockedFactory.instance_;
      }
    }

    public ISender Make(IConnection connection)
    {
      // Each call builds a new sender, so two calls with the same connection return two distinct
      // objects.
      return new Sender_Interlocked(connection);
    } // public ISender Make
  }
} 
