using System;

namespace IBM.XMS.Util
{
   /// <summary>
   /// Time utility for compatibility
   /// </summary>

   public sealed class Time
   {
      /// <summary>
      /// Ticks from 0001-01-01 to the Unix epoch, taken as a DateTimeKind.Unspecified value.
      /// </summary>
      static readonly long ticksBetween0001And1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks;

      private Time()
      {
      }

      /// <summary>
      /// Returns the current time in milliseconds.
      /// </summary>
      /// <returns>The current time</returns>
      public static long CurrentTimeMillis()
      {
          //Obtain the time from the Jan 1st, 1970
          DateTime datetime = System.DateTime.UtcNow;     
          // Subtracting the epoch from UTC ticks and dividing by 10000 ticks per millisecond gives
          // Unix time in milliseconds.
          return (datetime.Ticks - ticksBetween0001And1970)/TimeSpan.TicksPerMillisecond;
      }
   }
}
