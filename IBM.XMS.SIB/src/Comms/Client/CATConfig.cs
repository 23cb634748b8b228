namespace IBM.XMS.SIB.Comms.Client
{

    internal class CATConfig
    {
        /* CAT configuration */

        /// <summary>
        /// The config file section name for the comms component
        /// </summary>
        private const string COMMS_SECTION_NAME = "IBM.XMS/Comms";

        /// <summary>
        /// Config key IBM.XMS/Comms.HighQueueBytes
        /// </summary>
        private const string HIGH_QUEUE_BYTES_NAME = "HighQueueBytes";

        /// <summary>
        /// Config key IBM.XMS/Comms.LowQueueBytesFactor
        /// </summary>
        private const string LOW_QUEUE_BYTES_FACTOR_NAME = "LowQueueBytesFactor";

        /// <summary>
        /// Config key IBM.XMS/Comms.HighQueueBytesMax
        /// </summary>
        private const string HIGH_QUEUE_BYTES_MAX_NAME = "HighQueueBytesMax";

        /// <summary>
        /// Config key IBM.XMS/Comms.HighQueueBytesThreshold
        /// </summary>
        private const string HIGH_QUEUE_BYTES_THRESHOLD_NAME = "HighQueueBytesThreshold";

        /// <summary>
        /// Config key IBM.XMS/Comms.HighQueueBytesTimeout
        /// </summary>
        private const string HIGH_QUEUE_BYTES_TIMEOUT_NAME = "HighQueueBytesTimeout";

        /// <summary>
        /// Config key IBM.XMS/Comms.ForceRHRecvWithWaitFlush
        /// </summary>
        private const string FLUSH_RH_RECV_WAIT_CONFIG_NAME = "ForceRHRecvWithWaitFlush";

        /// <summary>
        /// The default HIGH_QUEUE_BYTES_NAME setting
        /// </summary>
        public const int HIGH_QUEUE_BYTES = 100 * 1024;

        /// <summary>
        /// The default LOW_QUEUE_BYTES_FACTOR setting
        /// </summary>
        public const double LOW_QUEUE_BYTES_FACTOR = 0.5;

        /// <summary>
        /// The default HIGH_QUEUE_THRESHOLD setting
        /// </summary>
        public const int HIGH_QUEUE_THRESHOLD = 0;

        /// <summary>
        /// The default HIGH_QUEUE_BYTES_MAX setting
        /// </summary>
        public const int HIGH_QUEUE_BYTES_MAX = 10 * 1024 * 1000;

        /// <summary>
        /// The default HIGH_QUEUE_BYTES_TIMEOUT setting
        /// </summary>
        public const int HIGH_QUEUE_BYTES_TIMEOUT = 2 * 1000;

        /// <summary>
        /// The value of the high message threshold for a consumer session's queue (in bytes).
        ///
        /// If the queue depth exceeds this value CAT layer notifies Java runtime.
        /// </summary>
        /// <param name="defaultValue">the default settings</param>
        /// <returns>the value of the high message threshold.</returns>
        internal static int GetHighQueueBytes(int defaultValue)
        {
            // Values not greater than zero are rejected in favour of the default.
            return Util.ConfigMgr.ReadInt32GreaterThan(
                COMMS_SECTION_NAME,
                HIGH_QUEUE_BYTES_NAME,
                0,
                defaultValue);
        }

        /// <summary>
        /// The value of the low message threshold for a consumer session's queue as a fraction of the high threshold value.
        /// </summary>
        /// <param name="defaultValue">the default settings</param>
        internal static double GetLowQueueBytesFactor(double defaultValue)
        {
            // No range is enforced here, so the factor is taken as configured.
            return Util.ConfigMgr.ReadDouble(
                COMMS_SECTION_NAME,
                LOW_QUEUE_BYTES_FACTOR_NAME,
                defaultValue);
        }

        /// <summary>
        /// Upper limit on the value of the high message threshold to which the client auto-tuning code will increase the threshold.
        /// </summary>
        /// <param name="defaultValue">the default settings</param>
        internal static int GetHighQueueBytesMax(int defaultValue)
        {
            return Util.ConfigMgr.ReadInt32GreaterThan(
                COMMS_SECTION_NAME,
                HIGH_QUEUE_BYTES_MAX_NAME,
                0,
                defaultValue);
        }

        /// <internal/>
        /// The percentage of maximum memory that can be consumed by all unconsumed messages across all consumer sessions on this connection.
        /// <param name="defaultValue">the default settings</param>
        internal static int GetHighQueueBytesThreshold(int defaultValue)
        {
            // Unlike the other integer settings, zero and negative values are accepted as read.
            return Util.ConfigMgr.ReadInt32(
                COMMS_SECTION_NAME,
                HIGH_QUEUE_BYTES_THRESHOLD_NAME,
                defaultValue);
        }

        /// <param name="defaultValue">the default settings</param>
        internal static int GetHighQueueBytesTimeout(int defaultValue)
        {
            return Util.ConfigMgr.ReadInt32GreaterThan(
                COMMS_SECTION_NAME,
                HIGH_QUEUE_BYTES_TIMEOUT_NAME,
                0,
                defaultValue);
        }

        /// <param name="defaultValue">the default settings</param>
        internal static bool GetFlushReceiveWait(bool defaultValue)
        {
            return Util.ConfigMgr.ReadBoolean(COMMS_SECTION_NAME,
                FLUSH_RH_RECV_WAIT_CONFIG_NAME,
                defaultValue);
        }

    }
}
