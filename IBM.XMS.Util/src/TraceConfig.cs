/*
 * Holds, as internal constants, the names and defaults for trace setup: keys under the trace
 * configuration section, the matching environment variable names, the trace file name parts, and
 * limits for file size and file count.
 */
using System;

namespace IBM.XMS.Util
{
    class TraceConfig
    {
        // Trace configuration property names
        internal const String TRACE_SECTION = "IBM.XMS/Trace";

        internal const String TRACE_FILEPATH = "traceFilePath";
        internal const String TRACE_SPEC = "traceSpecification";

        internal const String TRACE_FILESIZE = "traceFileSize";
        internal const String TRACE_NUMFILES = "traceFileNumber";
        internal const String TRACE_FORMAT = "traceFormat";
        internal const String TRACE_TYPE = "traceType";

        internal const String TRACE_FILE_BASENAME = "xms_trace_";
        internal const String TRACE_FILE_EXTENSION = ".log";
        /// <summary>
        /// Sizes are in bytes: 102400 is 100 × 1024 and 20971520 is 20 × 1024 × 1024.
        /// </summary>
        internal const long TRACE_MIN_FILESIZE = 102400;        // 100KB
        internal const long TRACE_DEFAULT_FILESIZE = 20971520;  // 20MB
        internal const int TRACE_DEFAULT_NUMFILES = 4;
        internal const String FFDC_FLAG = "ffdc";
        internal const String FFDC_DIRECTORY = "ffdcDirectory";

        // Supported trace format
        internal const String TRACE_FORMAT_BASIC = "BASIC";
        internal const String TRACE_FORMAT_ADVANCED = "ADVANCED";

        // Environment variables

        //  to turn tracing on
        internal const String XMS_TRACE_ON = "XMS_TRACE_ON";

        //  to set file system parameters
        internal const String XMS_TRACE_FILE_PATH = "XMS_TRACE_FILE_PATH";
        /// <summary>
        /// Each of these mirrors one configuration key above, for example XMS_TRACE_FILE_SIZE
        /// beside traceFileSize; traceType and the ffdc keys have no environment counterpart.
        /// </summary>
        internal const String XMS_TRACE_SPECIFICATION = "XMS_TRACE_SPECIFICATION";
        internal const String XMS_TRACE_FILE_SIZE = "XMS_TRACE_FILE_SIZE";
        internal const String XMS_TRACE_FILE_NUMBER = "XMS_TRACE_FILE_NUMBER";
        internal const String XMS_TRACE_FORMAT = "XMS_TRACE_FORMAT";
    }
}
