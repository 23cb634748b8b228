/*
 * Holds constants for topic wildcard syntax, a message queue size limit and multicast setting
 * keys. The struct has no instance state and only serves to group these constants.
 */
namespace IBM.XMS.WMQI
{
    internal struct SessionConfig
    {
        public const int MAX_MESSAGE_QUEUE_SIZE = 1000 ;
        /// <summary>
        /// Each wildcard is defined both as a string and as a char, and the two forms must hold the
        /// same character. TopicHandler.ParsePattern splits on '/' itself, which is the same
        /// character as SUBTOPIC_SEPARATOR_CHAR.
        /// </summary>
        public const string SUBTOPIC_MATCHMANY = "#" ;
        public const string SUBTOPIC_MATCHONE = "+" ;
        public const char SUBTOPIC_SEPARATOR_CHAR  = '/' ;
        public const char SUBTOPIC_MATCHMANY_CHAR = '#' ;
        public const char SUBTOPIC_MATCHONE_CHAR  = '+' ;

         /* Multicast fields */
        public const string MULTICAST = "MULTICAST";
        /// <summary>
        /// These multicast constants are key names, not setting values, and each string equals the
        /// name of its own constant.
        /// </summary>
        public const string MULTICAST_ENABLED = "MULTICAST_ENABLED";
        public const string MULTICAST_DATA_PORT = "MULTICAST_DATA_PORT";
        public const string MULTICAST_LOG_ERROR_REPORTS = "MULTICAST_LOG_ERROR_REPORTS";
        public const string MULTICAST_TRACING_LEVEL = "MULTICAST_TRACING_LEVEL";
        public const string MULTICAST_LOG_FILE = "MULTICAST_LOG_FILE";
        public const string MULTICAST_BACKOFF_TIME_MILLIS = "MULTICAST_BACKOFF_TIME_MILLIS";
        public const string MULTICAST_NACK_CHECK_PERIOD_MILLIS = "MULTICAST_NACK_CHECK_PERIOD_MILLIS";
        public const string MULTICAST_SOCKET_BUFFER_SIZE_KBYTE = "MULTICAST_SOCKET_BUFFER_SIZE_KBYTE";
        public const string MULTICAST_MULTICAST_INTERFACE = "MULTICAST_MULTICAST_INTERFACE";
        public const string MULTICAST_MULTICAST_IPV6INTERFACE = "MULTICAST_MULTICAST_IPV6INTERFACE";
        public const string MULTICAST_PACKET_BUFFERS = "MULTICAST_PACKET_BUFFERS";
        public const string MULTICAST_PROTOCOL_TYPE = "MULTICAST_PROTOCOL_TYPE";
        public const string MULTICAST_MAX_MEMORY_ALLOWED_K_BYTES = "MULTICAST_MAX_MEMORY_ALLOWED_K_BYTES";
    }
}
