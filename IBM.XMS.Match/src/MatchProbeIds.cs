/*
 * Holds the probe identifier strings, one constant per call site, each named after its class and
 * method with an ordinal suffix. Every constant maps to a distinct XMS_MATCH_ value, numbered
 * consecutively.
 */
namespace IBM.XMS.Match
{
	internal struct MatchProbeIds
	{
		/// <summary>
		/// This constant sits ahead of the probe-constants block but still takes the first number
		/// in the same sequence.
		/// </summary>
		public const string MatchTarget_Duplicate_1 = "XMS_MATCH_1";

		/// <summary>
		/// probe constants
		/// </summary>
		public const string Matching_CreateFactoryInstance_1 = "XMS_MATCH_2";
		public const string Evaluator_Eval_1 = "XMS_MATCH_3";
		public const string IBMUnicodeCharStream_ExpandBuffer_1 = "XMS_MATCH_4";
		public const string SimpleTestImpl_Selects_1 = "XMS_MATCH_5";
		public const string SelectorImpl_Decode_1 = "XMS_MATCH_6";
		public const string SelectorImpl_Clone_1 = "XMS_MATCH_7";
		public const string ParseUtil_ConvertLike_1 = "XMS_MATCH_8";
		/// <summary>
		/// Trailing ordinals such as _1 and _2 keep constants for the same class and method
		/// distinct from each other.
		/// </summary>
		public const string MatchParserImplTokenManager_jjMoveNfa_0_1 = "XMS_MATCH_9";
		public const string MatchParserImplTokenManager_jjMoveNfa_0_2 = "XMS_MATCH_10";
		public const string MatchSpaceImpl_AddTarget_1 = "XMS_MATCH_11";
		public const string MatchSpaceImpl_AddTarget_2 = "XMS_MATCH_12";
		public const string MatchSpaceImpl_Search_1 = "XMS_MATCH_13";
		public const string MatchSpaceImpl_Search_2 = "XMS_MATCH_14";
		public const string MatchSpaceImpl_PessimisticGet_1 = "XMS_MATCH_15";
		public const string MatchSpaceImpl_PessimisticGet_2 = "XMS_MATCH_16";
		public const string MatchSpaceImpl_PessimisticGet_3 = "XMS_MATCH_17";
		public const string MatchSpaceImpl_RemoveTarget_1 = "XMS_MATCH_18";
		public const string MatchSpaceImpl_RemoveTarget_2 = "XMS_MATCH_19";
		public const string MatchCache_Clone_1 = "XMS_MATCH_20";
	}
}
