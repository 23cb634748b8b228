/*
 * Holds trace and FFDC settings (specification, file path, size, count, format, base names and
 * directory) as static strings behind get/set properties. It also forwards two calls to the
 * tracing layer: Tr.LoadTraceConfig, and installing an external header provider on
 * XMSTraceListener. No member here parses or checks the stored values.
 */
using System.Runtime.CompilerServices;

using IBM.XMS.Util;

namespace IBM.XMS.Util {
	public class XMSTraceAdapter {
		/// <summary>
		/// Volatile so that a value set on one thread is seen by reads on other threads; each
		/// access is a single read or write, not a guarded read-then-write.
		/// </summary>
		private static volatile string traceSpec_;
		private static volatile string traceFilePath_;
		private static volatile string traceFileSize_;
		private static volatile string traceFileNumber_;
		private static volatile string traceFormat_;
		private static volatile string traceFileBaseName_;
		private static volatile string ffdcFileBaseName_;
		private static volatile string ffdcDirectory_;
 
		public static void LoadTraceSpecifications()
		{
			Tr.LoadTraceConfig();
		}

		public static void RegisterExternalTraceHeader(IExternalTraceHeader iext)
		{
			XMSTraceListener.ExternalTraceHeader = iext;
		}

		public static string TraceSpecification
		{
			get
			{
				return traceSpec_;
			}
			set
			{
				traceSpec_ = value;
			}
		}
		public static string TraceFilePath
		{
			get
			{
				return traceFilePath_;
			}
			set
			{
				traceFilePath_ = value;
			}
		}
		public static string TraceFileSize
		{
			get
			{
				return traceFileSize_;
			}
			set
			{
				traceFileSize_ = value;
			}
		}
		public static string TraceFileNumber
		{
			get
			{
				return traceFileNumber_;
			}
			set
			{
				traceFileNumber_ = value;
			}
		}
		
		public static string TraceFormat
		{
			get
			{
				return traceFormat_;
			}
			set
			{
				traceFormat_ = value;
			}
		}
		public static string TraceFileBaseName
		{
			get
			{
				return traceFileBaseName_;
			}
			set
			{
				// Only the first non-null value sticks, and later sets are ignored; setting null
				// leaves the name open to a later set.
				if (traceFileBaseName_ == null)
					traceFileBaseName_ = value;
			}
		}
		public static string FFDCFileBaseName
		{
			get
			{
				return ffdcFileBaseName_;
			}
			set
			{
				ffdcFileBaseName_ = value;
			}
		}
		public static string FFDCDirectory
		{
			get
			{
				return ffdcDirectory_;
			}
			set
			{
				ffdcDirectory_ = value;
			}
		}	
	}
	
}
