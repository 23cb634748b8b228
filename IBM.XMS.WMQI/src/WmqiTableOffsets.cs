/*
 * Gives index positions into three kinds of row: a multicast table row with eight fields, numbered
 * 0 to 7, a two-field Tmins row and a two-field start time row.
 */
namespace IBM.XMS.WMQI
{
    internal struct WmqiTableOffsets
    {
        internal const int MulticastTableTopic           = 0;
         internal const int MulticastTablePartitionLabel   = 1;
        internal const int MulticastTableGroupAddress     = 2;
        internal const int MulticastTableEnabled          = 3;
        internal const int MulticastTableReliable         = 4;
         internal const int MulticastTableQop              = 5;
        internal const int MulticastTableKey              = 6;
        internal const int MulticastTableTimeStamp        = 7;

        /// <summary>
        /// Each group restarts at 0, so a constant is only meaningful for its own kind of row.
        /// </summary>
        internal const int TminsPubEnd                       = 0;
        internal const int TminsTmin                         = 1;


        internal const int StartTimePubEnd                 = 0;
        internal const int StartTimeStamp                    = 1;
    }
}
