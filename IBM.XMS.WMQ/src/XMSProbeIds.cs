/*
 * Holds fixed string identifiers, each named after a class, a method and an ordinal, that mark
 * distinct points in the code for failure recording. The class holds only constants, grouped by
 * owning class into numeric bands. Being const, each value is compiled into every place that reads
 * it, so changing one means rebuilding those callers.
 */
namespace IBM.XMS.WMQ
{
	/// <summary>
	/// Provide different ProbeIds in the product to be used in FFDC.
	/// </summary>
	internal sealed class XMSProbeIds
	{
		/// <summary>
		/// Session ids sit in the 100 band in steps of five, leaving numbers such as 101 to 104
		/// unused, so a later site for the same method can take a nearby number without shifting
		/// others.
		/// </summary>
		internal const string WmqSession_CheckNonNullQueueManager_1 = "XMS_WMQ_100";
		internal const string WmqSession_GetBrokerResponse_1 = "XMS_WMQ_105";
		internal const string WmqSession_GetBrokerResponse_2 = "XMS_WMQ_106";
		internal const string WmqSession_CommitTransaction_1 = "XMS_WMQ_110";
		internal const string WmqSession_RollbackTransaction_1 = "XMS_WMQ_115";
		/// <summary>
		/// Subscription engine ids carry on that band in steps of five, from 125 to 140.
		/// </summary>
		internal const string WmqSubscriptionEngine_OpenSubscription_1 = "XMS_WMQ_125";
		internal const string WmqSubscriptionEngine_OpenSubscriberQueue_1 = "XMS_WMQ_130";
		internal const string WmqSubscriptionEngine_OpenDurableSubscription_1 = "XMS_WMQ_135";
		internal const string WmqSubscriptionEngine_DurableUnsubscribe_1 = "XMS_WMQ_140";
		/// <summary>
		/// Cleanup handle and message consumer share the 200 band. The seven consumer constructor
		/// sites take 202 to 208, following their suffix order.
		/// </summary>
		internal const string WmqCleanupHandle_CreateCleanUpHandle_1 = "XMS_WMQ_200";
		internal const string WmqMessageConsumer_WmqMessageConsumer_1 = "XMS_WMQ_202";
		internal const string WmqMessageConsumer_WmqMessageConsumer_2 = "XMS_WMQ_203";
		internal const string WmqMessageConsumer_WmqMessageConsumer_3 = "XMS_WMQ_204";
		internal const string WmqMessageConsumer_WmqMessageConsumer_4 = "XMS_WMQ_205";
		internal const string WmqMessageConsumer_WmqMessageConsumer_5 = "XMS_WMQ_206";
		internal const string WmqMessageConsumer_WmqMessageConsumer_6 = "XMS_WMQ_207";
		internal const string WmqMessageConsumer_WmqMessageConsumer_7 = "XMS_WMQ_208";
		/// <summary>
		/// Bytes message ids run from 300 to 320. Each Write method has a _1 and a _2 site with
		/// consecutive numbers, for example WriteInt has 312 and 313.
		/// </summary>
		internal const string WmqBytesMessage_ReadDouble_1 = "XMS_WMQ_300";
		internal const string WmqBytesMessage_ReadUTF_1 = "XMS_WMQ_301";
		internal const string WmqBytesMessage_WriteByte_1 = "XMS_WMQ_302";
		internal const string WmqBytesMessage_WriteByte_2= "XMS_WMQ_303";
		internal const string WmqBytesMessage_WriteBytes_1 = "XMS_WMQ_304";
		internal const string WmqBytesMessage_WriteBytes_2 = "XMS_WMQ_305";
		internal const string WmqBytesMessage_WriteChar_1 = "XMS_WMQ_306";
		internal const string WmqBytesMessage_WriteChar_2 = "XMS_WMQ_307";
		internal const string WmqBytesMessage_WriteDouble_1 = "XMS_WMQ_308";
		internal const string WmqBytesMessage_WriteDouble_2 = "XMS_WMQ_309";
		internal const string WmqBytesMessage_WriteFloat_1 = "XMS_WMQ_310";
		internal const string WmqBytesMessage_WriteFloat_2 = "XMS_WMQ_311";
		internal const string WmqBytesMessage_WriteInt_1 = "XMS_WMQ_312";
		internal const string WmqBytesMessage_WriteInt_2 = "XMS_WMQ_313";
		internal const string WmqBytesMessage_WriteLong_1 = "XMS_WMQ_314";
		internal const string WmqBytesMessage_WriteLong_2 = "XMS_WMQ_315";
		internal const string WmqBytesMessage_WriteShort_1 = "XMS_WMQ_316";
		internal const string WmqBytesMessage_WriteShort_2 = "XMS_WMQ_317";
		internal const string WmqBytesMessage_WriteUTF_1 = "XMS_WMQ_318";
		internal const string WmqBytesMessage_WriteUTF_2 = "XMS_WMQ_319";
		internal const string WmqBytesMessage_ExportBody_1 = "XMS_WMQ_320";
		/// <summary>
		/// Object, map and stream messages start their own bands at 350, 400 and 450.
		/// </summary>
		internal const string WmqObjectMessage_get_Object_1 = "XMS_WMQ_350";
		internal const string WmqObjectMessage_set_Object_1 = "XMS_WMQ_351";
		internal const string WmqMapMessage_ImportBody_1 = "XMS_WMQ_400";
		internal const string WmqStreamMessage_ImportBody_1 = "XMS_WMQ_450";
		internal const string WmqStreamMessage_ReadField_1 = "XMS_WMQ_451";
		internal const string WmqStreamMessage_ReadField_2 = "XMS_WMQ_452";
		internal const string WmqCleanup_PerformCleanup_1 = "XMS_WMQ_500";
		/// <summary>
		/// This id ends in a letter rather than the numeric pattern. No two constants here share a
		/// value, and nothing in the class enforces that, so check by hand when adding one.
		/// </summary>
		internal const string XmsErrUtil_NewException_1 = "XMS_WMQ_E1";
	}
}
