using System;
using System.IO;

namespace IBM.XMS.Util
{
   /// <summary>
   /// A single position mark shared by nested users: the first Mark records the position, each
   /// Dispose releases one hold, and the last release forgets it.
   /// </summary>
   public sealed class StreamMark : IDisposable
   {
      StreamMarkMgr mgr_;
      MemoryStream stream_;
      int refCount_;
      long position_ = -1;

      public StreamMark(MemoryStream stream, StreamMarkMgr mgr)
      {
         mgr_ = mgr;
         stream_ = stream;
      }

      public MemoryStream Stream
      {
         get { return stream_; }
      }

      public long Position
      {
         get { return position_; }
      }

      public void Mark()
      {
         // Only remember position if we're at the start of the marking process.
         // Otherwise we'd forget where we should reset to if we were to mark()
         // again after reading some data.
         if (position_ == -1) {
            position_ = stream_.Position;
         }
         refCount_++;
      }

      public void Reset()
      {
         // If no Mark is outstanding, position_ is -1 and setting a MemoryStream position to a
         // negative value throws.
         stream_.Position = position_;
      }

      public void Dispose()
      {
         // Every Dispose must pair with one Mark; an extra Dispose takes the count below zero and
         // the position is then never cleared.
         if (--refCount_ == 0) {
            position_ = -1;
         }
      }
   }
}
