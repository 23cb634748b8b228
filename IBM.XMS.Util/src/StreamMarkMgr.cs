using System.IO;

namespace IBM.XMS.Util
{
   /// <summary>
   /// Holds one StreamMark per stream, so every caller shares the same mark and reference count.
   /// </summary>
   public sealed class StreamMarkMgr
   {
      StreamMark instance_;

      public StreamMarkMgr(MemoryStream stream)
      {
         instance_ = new StreamMark(stream, this);
      }

      /// <summary>
      /// Returns the wrapped stream in its current position. It also
      /// ensures that when the caller accesses reads and writes to
      /// the stream that they can use reset() to return to the
      /// places the stream was initially at.
      /// 
      /// Don't forget to dispose() it.
      /// </summary>
      public StreamMark StreamMark
      {
         get
         {
            // Reading this property adds a hold, so each read must be matched by one Dispose.
            instance_.Mark();
            return instance_;
         }
      }
   }
}
