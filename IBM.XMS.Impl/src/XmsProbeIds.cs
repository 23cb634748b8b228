/*
 * Holds a fixed table of string identifiers, one for each named location in the XMS
 * implementation, with a doc comment pairing each one with a class and method such as
 * MessageProducer.SendMessage or Session.CommitTransaction. The values run from XMS_IMPL_1 to
 * XMS_IMPL_80 in declaration order, with none repeated. A method that has several locations gets
 * several constants suffixed _1, _2 and _3. Every member is an internal const string, so its value
 * is fixed at compile time and copied into each place that uses it.
 */
using System;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// The class is declared without an access modifier, so it is internal to its assembly, and it
    /// holds only constants. Since the values are inlined, changing one changes the string every
    /// user of it sees. Keeping each value unique is what lets two locations in one method, such as
    /// BytesMessage.WriteInt's _1 and _2, be told apart. Names shorten the class and method from
    /// the doc comment and end in a running number for each method, with get_ marking a property
    /// getter, as in Session_get_Transaction_1.
    /// </summary>
    class XmsProbeIds
    {
        /// <summary>
        /// XMS.Impl.Destination.Destination
        /// </summary>
        internal const String Destination_Destination_1 = "XMS_IMPL_1";

        /// <summary>
        /// XMS.Impl.XmsErrUtil.NewException
        /// </summary>
        internal const String XmsErrUtil_NewException_1 = "XMS_IMPL_2";

        /// <summary>
        /// XMS.Impl.MessageConsumer.EmergencyClose
        /// </summary>
        internal const String MsgConsumer_EmergencyClose_1 = "XMS_IMPL_3";

        /// <summary>
        /// XMS.Impl.MessageConsumer.AsyncConsumeMessageHandler
        /// </summary>
        internal const String MsgConsumer_AsyncConsumeMessageHandler_1 = "XMS_IMPL_4";

        /// <summary>
        /// XMS.Impl.MessageConsumer.AsyncConsumeMessageHandler
        /// </summary>
        internal const String MsgConsumer_AsyncConsumeMessageHandler_2 = "XMS_IMPL_5";

        /// <summary>
        /// XMS.Impl.MessageConsumer.AsyncConsumeMessageHandler
        /// </summary>
        internal const String MsgConsumer_AsyncConsumeMessageHandler_3 = "XMS_IMPL_6";

        /// <summary>
        /// XMS.Impl.MessageConsumer.MessageConsumer
        /// </summary>
        internal const String MsgConsumer_MsgConsumer_1 = "XMS_IMPL_7";

        /// <summary>
        /// XMS.Impl.MessageConsumer.CreateCoreConsumerSession
        /// </summary>
        internal const String MsgConsumer_CreateCoreConsumerSession_1 = "XMS_IMPL_8";

        /// <summary>
        /// XMS.Impl.MessageConsumer.CreateCoreConsumerSession
        /// </summary>
        internal const String MsgConsumer_CreateCoreConsumerSession_2 = "XMS_IMPL_9";

        /// <summary>
        /// XMS.Impl.MessageConsumer.SetAsyncHandler
        /// </summary>
        internal const String MsgConsumer_SetAsyncHandler_1 = "XMS_IMPL_10";

        /// <summary>
        /// XMS.Impl.MessageConsumer.RemoveAsyncHandler
        /// </summary>
        internal const String MsgConsumer_RemoveAsyncHandler_1 = "XMS_IMPL_11";

        /// <summary>
        /// XMS.Impl.MessageConsumers.AsyncConsumeMessagesHandler
        /// </summary>
        internal const String MsgConsumer_AsyncConsumeMessagesHandler_1 = "XMS_IMPL_12";

        /// <summary>
        /// XMS.Impl.MessageProducer.MessageProducer
        /// </summary>
        internal const String MsgProducer_MsgProducer_1 = "XMS_IMPL_13";

        /// <summary>
        /// XMS.Impl.MessageProducer.MessageProducer
        /// </summary>
        internal const String MsgProducer_MsgProducer_2 = "XMS_IMPL_14";

        /// <summary>
        /// XMS.Impl.MessageProducer.SendMessage
        /// </summary>
        internal const String MsgProducer_SendMessage_1 = "XMS_IMPL_15";

        /// <summary>
        /// XMS.Impl.MessageProducer.SendMessage
        /// </summary>
        internal const String MsgProducer_SendMessage_2 = "XMS_IMPL_16";

        /// <summary>
        /// XMS.Impl.MessageProducer.SendMessage
        /// </summary>
        internal const String MsgProducer_SendMessage_3 = "XMS_IMPL_17";
        
        /// <summary>
        /// XMS.Impl.URIDestinationCreator.ProcessNVPs
        /// </summary>
        internal const String URIDestinationCreator_ProcessNVPs_1 = "XMS_IMPL_18";
        
        /// <summary>
        /// XMS.Impl.URIDestinationCreator.ProcessNVPs
        /// </summary>
        internal const String URIDestinationCreator_ProcessNVPs_2 = "XMS_IMPL_19";
        
        /// <summary>
        /// XMS.Impl.URIDestinationCreator.ConfigureDestinationFromMap
        /// </summary>
        internal const String URIDestinationCreator_ConfigureDestinationFromMap_1 = "XMS_IMPL_20";
        
        /// <summary>
        /// XMS.Impl.MsgDestEncodingUtils.GetMessageRepresentationFromDest
        /// </summary>
        internal const String MsgDestEncodingUtils_GetMessageRepresentationFromDest_1 = "XMS_IMPL_21";
        
        /// <summary>
        /// XMS.Impl.MsgDestEncodingUtils.GetDestinationFromMsgRepresentation
        /// </summary>
        internal const String MsgDestEncodingUtils_GetDestinationFromMsgRepresentation_1 = "XMS_IMPL_22";

        /// <summary>
        /// XMS.Impl.MsgDestEncodingUtils.ShortenValueEncoding
        /// </summary>
        internal const String MsgDestEncodingUtils_ShortenValueEncoding_1 = "XMS_IMPL_23";

        /// <summary>
        /// XMS.Impl.MsgDestEncodingUtils.LengthenValueEncoding
        /// </summary>
        internal const String MsgDestEncodingUtils_LengthenValueEncoding_1 = "XMS_IMPL_24";

        /// <summary>
        /// XMS.Impl.MsgDestEncodingUtils.LoadPropertyInfo
        /// </summary>
        internal const String MsgDestEncodingUtils_LoadPropertyInfo_1 = "XMS_IMPL_25";
        
        /// <summary>
        /// XMS.Impl.MsgDestEncodingUtils.LoadPropertyInfo
        /// </summary>
        internal const String MsgDestEncodingUtils_LoadPropertyInfo_2 = "XMS_IMPL_26";

        /// <summary>
        /// XMS.Impl.MsgDestEncodingUtils.GetDefaultValueDecoding
        /// </summary>
        internal const String MsgDestEncodingUtils_GetDefaultValueDecoding_1 = "XMS_IMPL_27";

        /// <summary>
        /// XMS.Impl.MsgDestEncodingUtils.GetDefaultValueDecoding
        /// </summary>
        internal const String MsgDestEncodingUtils_GetDefaultValueDecoding_2 = "XMS_IMPL_28";
        
        /// <summary>
        /// XMS.Impl.MsgDestEncodingUtils.GetNativePropertyType
        /// </summary>
        internal const String MsgDestEncodingUtils_GetNativePropertyType_1 = "XMS_IMPL_29";

        /// <summary>
        /// XMS.Impl.MsgDestEncodingUtils.SetDestinationProperty
        /// </summary>
        internal const String MsgDestEncodingUtils_SetDestinationProperty_1 = "XMS_IMPL_30";
        
        /// <summary>
        /// XMS.Impl.MsgDestEncodingUtils.SetDestinationProperty
        /// </summary>
        internal const String MsgDestEncodingUtils_SetDestinationProperty_2 = "XMS_IMPL_31";

        /// <summary>
        /// XMS.Impl.WmqiDestEncodingUtils.GetMessageRepresentationFromDest
        /// </summary>
        internal const String WmqiDestEncodingUtils_GetMessageRepresentationFromDest_1 = "XMS_IMPL_32";
        
        /// <summary>
        /// XMS.Impl.WmqiDestEncodingUtils.GetDestinationFromMsgRepresentation
        /// </summary>
        internal const String WmqiDestEncodingUtils_GetDestinationFromMsgRepresentation_1 = "XMS_IMPL_33";

        /// <summary>
        /// XMS.Impl.Message.ObtainMFPFactory
        /// </summary>
        internal const String Message_ObtainMFPFactory_1 = "XMS_IMPL_34";

        /// <summary>
        /// XMS.Impl.Message.Message
        /// </summary>
        internal const String Message_Message_1 = "XMS_IMPL_35";

        /// <summary>
        /// XMS.Impl.Message.JMSDeliveryMode
        /// </summary>
        internal const String Message_JMSDeliveryMode_1 = "XMS_IMPL_36";

        /// <summary>
        /// XMS.Impl.Message.JMSCorrelationIDAsBytes
        /// </summary>
        internal const String Message_JMSCorrelationIDAsBytes_1 = "XMS_IMPL_37";

        /// <summary>
        /// XMS.Impl.BytesMessage.ExportBody.
        /// </summary>
        internal const String BytesMessage_ExportBody_1 = "XMS_IMPL_38";

        /// <summary>
        /// XMS.Impl.BytesMessage.ReadDouble.
        /// </summary>
        internal const String BytesMessage_ReadDouble_1 = "XMS_IMPL_39";

        /// <summary>
        /// XMS.Impl.BytesMessage.ReadUTF.
        /// </summary>
        internal const String BytesMessage_ReadUTF_1 = "XMS_IMPL_40";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteInt.
        /// </summary>
        internal const String BytesMessage_WriteInt_1 = "XMS_IMPL_41";
 
        /// <summary>
        /// XMS.Impl.BytesMessage.WriteInt.
        /// </summary>
        internal const String BytesMessage_WriteInt_2 = "XMS_IMPL_42";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteShort.
        /// </summary>
        internal const String BytesMessage_WriteShort_1 = "XMS_IMPL_43";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteShort.
        /// </summary>
        internal const String BytesMessage_WriteShort_2 = "XMS_IMPL_44";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteFloat.
        /// </summary>
        internal const String BytesMessage_WriteFloat_1 = "XMS_IMPL_45";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteFloat.
        /// </summary>
        internal const String BytesMessage_WriteFloat_2 = "XMS_IMPL_46";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteDouble.
        /// </summary>
        internal const String BytesMessage_WriteDouble_1 = "XMS_IMPL_47";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteDouble.
        /// </summary>
        internal const String BytesMessage_WriteDouble_2 = "XMS_IMPL_48";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteByte.
        /// </summary>
        internal const String BytesMessage_WriteByte_1 = "XMS_IMPL_49";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteByte.
        /// </summary>
        internal const String BytesMessage_WriteByte_2 = "XMS_IMPL_50";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteBytes.
        /// </summary>
        internal const String BytesMessage_WriteBytes_1 = "XMS_IMPL_51";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteBytes.
        /// </summary>
        internal const String BytesMessage_WriteBytes_2 = "XMS_IMPL_52";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteLong.
        /// </summary>
        internal const String BytesMessage_WriteLong_1 = "XMS_IMPL_53";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteLong.
        /// </summary>
        internal const String BytesMessage_WriteLong_2 = "XMS_IMPL_54";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteChar.
        /// </summary>
        internal const String BytesMessage_WriteChar_1 = "XMS_IMPL_55";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteChar.
        /// </summary>
        internal const String BytesMessage_WriteChar_2 = "XMS_IMPL_56";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteUTF.
        /// </summary>
        internal const String BytesMessage_WriteUTF_1 = "XMS_IMPL_57";

        /// <summary>
        /// XMS.Impl.BytesMessage.WriteUTF.
        /// </summary>
        internal const String BytesMessage_WriteUTF_2 = "XMS_IMPL_58";

        /// <summary>
        /// XMS.Impl.ObjectMessage.get_Object.
        /// </summary>
        internal const String ObjectMessage_get_Object_1 = "XMS_IMPL_59";

        /// <summary>
        /// XMS.Impl.ObjectMessage.set_Object.
        /// </summary>
        internal const String ObjectMessage_set_Object_1 = "XMS_IMPL_60";

        /// <summary>
        /// XMS.Impl.ConnectionFactory.CreateConnection.
        /// </summary>
        internal const String ConnectionFactory_CreateConnection_1 = "XMS_IMPL_61";

        /// <summary>
        /// XMS.Impl.Connection.Dispose.
        /// </summary>
        internal const String Connection_Dispose_1 = "XMS_IMPL_62";

        /// <summary>
        /// XMS.Impl.ConnectionListener.CommsFailure.
        /// </summary>
        internal const String ConnectionListener_CommsFailure_1 = "XMS_IMPL_63";

        /// <summary>
        /// XMS.Impl.ConnectionListener.AsynchronousException.
        /// </summary>
        internal const String ConnectionListener_AsynchronousException_1 = "XMS_IMPL_64";

        /// <summary>
        /// XMS.Impl.XmsUtils.InboundMessagePath.
        /// </summary>
        internal const String XmsUtils_InboundMessagePath_1 = "XMS_IMPL_65";

        /// <summary>
        /// XMS.Impl.XmsUtils.InboundMessagePath.
        /// </summary>
        internal const String XmsUtils_InboundMessagePath_2 = "XMS_IMPL_66";
        
        /// <summary>
        /// XMS.Impl.DurableSubscriber.CreateCoreConsumerSession
        /// </summary>
        internal const String DurableSubscriber_CreateCoreConsumerSession_1 = "XMS_IMPL_67";

        /// <summary>
        /// XMS.Impl.DurableSubscriber.CreateCoreConsumerSession
        /// </summary>
        internal const String DurableSubscriber_CreateCoreConsumerSession_2 = "XMS_IMPL_68";

        /// <summary>
        /// XMS.Impl.QueueBrowser.QueueBrowser.
        /// </summary>
        internal const String QueueBrowser_QueueBrowser_1 = "XMS_IMPL_69";

        /// <summary>
        /// XMS.Impl.QueueBrowser.InstantiateBrowser.
        /// </summary>
        internal const String QueueBrowser_InstantiateBrowser_1 = "XMS_IMPL_70";

        /// <summary>
        /// XMS.Impl.QueueBrowser.InstantiateBrowser.
        /// </summary>
        internal const String QueueBrowser_InstantiateBrowser_2 = "XMS_IMPL_71";

        /// <summary>
        /// XMS.Impl.QueueBrowser.InstantiateBrowser.
        /// </summary>
        internal const String QueueBrowser_InstantiateBrowser_3 = "XMS_IMPL_72";

        /// <summary>
        /// XMS.Impl.Session.Session.
        /// </summary>
        internal const String Session_Session_1 = "XMS_IMPL_73";

        /// <summary>
        /// XMS.Impl.Session.Unsubscribe.
        /// </summary>
        internal const String Session_Unsubscribe_1 = "XMS_IMPL_74";

        /// <summary>
        /// XMS.Impl.Session.Transaction.
        /// </summary>
        internal const String Session_get_Transaction_1 = "XMS_IMPL_75";

        /// <summary>
        /// XMS.Impl.Session.CommitTransaction.
        /// </summary>
        internal const String Session_CommitTransaction_1 = "XMS_IMPL_76";
        
        /// <summary>
        /// XMS.Impl.Session.CreateTemporaryDestination
        /// </summary>
        internal const String Session_CreateTemporaryDestination_1 = "XMS_IMPL_77";

        /// <summary>
        /// XMS.Impl.Session.DeleteTemporaryDestination
        /// </summary>
        internal const String Session_DeleteTemporaryDestination_1 = "XMS_IMPL_78";

        /// <summary>
        /// XMS.Impl.Session.DeleteTemporaryDestination
        /// </summary>
        internal const String Session_DeleteTemporaryDestination_2 = "XMS_IMPL_79";

        /// <summary>
        /// XMS.Impl.Session.RollbackTransaction.
        /// </summary>
        internal const String Session_RollbackTransaction_1 = "XMS_IMPL_80";
    }
}
