using IBM.WMQ;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// Utility class that classifies MQ completion and reason codes.
	/// </summary>
	internal class WmqReason {
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqReason), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");

		/// <summary>
		/// A set of MQ impossible reason codes
		/// </summary>
		private static int[] impossibleReasons = {
													 2004, 2018, 2019, 2020, 2021, 2022, 2023, 2026, 6125, 2036,
													 2037, 2038, 2039, 2093, 2094, 2043, 2044, 2062, 2065, 2067,
													 2075, 2076, 2078, 2090, 2097, 2099, 2134, 2135, 2139, 2141,
													 2148, 2149, 2154, 2155, 2156, 2158, 2159, 2173, 2186, 2191,
													 2194, 2219, 2220, 2235, 2236, 2237, 2238, 2239, 2247, 2248,
													 2253, 2260, 2265, 2277, 2299, 2300, 2301, 2307, 2310, 2312,
													 2314, 2319, 2320, 2321, 2323, 2327, 2331, 2333, 2334, 2335,
													 2336, 2337, 2338, 2339, 2356, 2358, 2380, 2383, 2384, 2385,
													 2386, 2389, 2390, 2392, 2395, 2396, 2414, 2415, 2416, 2420,
													 2422, 2424, 2426, 2002, 2066, 2257
												 };
		/// <summary>
		/// Static method that evaluates the reason code to determine if it is part of the 
		/// impossible reason codes.
		/// </summary>
		/// <param name="compCode">Completion Code</param>
		/// <param name="reason">Reason Code</param>
		/// <returns>Flag to specify if it's impossible</returns> 
		public static bool IsImpossibleReason(int compCode, int reason) {
			if (tc.EntryEnabled) Tr.Entry(tc, "IsImpossibleReason(int,int)", new object[] {compCode, reason});
			// The reason list is checked first. A listed reason returns true even when the
			// completion code is valid.
			int i = 0;

			for (i = 0; i < impossibleReasons.Length; i++) {
				if  (impossibleReasons[i] == reason) {
					if (tc.EntryEnabled) Tr.Exit(tc, "IsImpossibleReason(int,int)");
					return true;
				}
			}

			// Any completion code other than OK, WARNING or FAILED counts as impossible, whatever
			// the reason.
			if (MQC.MQCC_OK != compCode &&
				MQC.MQCC_WARNING != compCode &&
				MQC.MQCC_FAILED != compCode) {
				if (tc.EntryEnabled) Tr.Exit(tc, "IsImpossibleReason(int,int)", new object[] {compCode, reason});
				return true;
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "IsImpossibleReason(int,int)");
			return false;
		}

		/// <summary>
		/// MQ reason codes that indicate a context error
		/// </summary>
		
		private static int[] contextErrors = {
											 2097,
											 2098,
											 6102,
											 6121,
											 6122
											 };
		/// <summary>
		/// A function that returns true if Reason Code implies that the connection has
		/// been broken.
		/// </summary>
		/// <param name="reason">
		/// Reason code to check.
		/// </param>
		/// <returns></returns>
		public static bool IsConnectionBroken(int reason) {
			if (tc.EntryEnabled) Tr.Entry(tc, "IsConnectionBroken(int)", new object[] { reason });

			// Only these exact reason codes count as a broken connection. Every other code,
			// including 0, returns false.
			if (2009 == reason ||
				2195 == reason ||
				2059 == reason ||
				2273 == reason ||
				2161 == reason ||
				2162 == reason ||
				2279 == reason ||
				2203 == reason ||
				2202 == reason ||
				2223 == reason){
				if (tc.EntryEnabled) Tr.Exit(tc, "IsConnectionBroken(int)");
				return true;
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "IsConnectionBroken(int)");
			return false;
		}

		/// <summary>
		/// A function that returns true if a Reason Code indicates that there is a context
		/// error.
		/// </summary>
		/// <param name="reason">
		/// Reason code to check.
		/// </param>
		/// <returns></returns> 
		public static bool IsContextError(int reason) {
			if (tc.EntryEnabled) Tr.Entry(tc, "IsContextError(int)");
			try {
				// The finally block makes sure the exit trace is written on both return paths.
				for (int i = 0; i < contextErrors.Length; i++) {
					if  (contextErrors[i] == reason) {
						return true;
					}
				}

				return false;
			}
			finally {
				if (tc.EntryEnabled) Tr.Exit(tc, "IsContextError(int)");
			}
		}
	}
}
