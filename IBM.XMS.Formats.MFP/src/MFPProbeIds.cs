/*
 * Gathers the string labels that mark points where an exception is handed to FFDC processing.
 * Three of them appear in CompHandshakeImpl, each passed as the probe-id argument of
 * MfpFFDCFilter.ProcessException next to the failing method's name.
 */
namespace IBM.XMS.Formats.MFP
{
    /// <summary>
    /// This class contains identifiers to be used to mark probe points.
    /// </summary>
    internal class MFPProbeIds
    {
        /// <summary>
        /// Names follow ClassName_MemberName_N, where the trailing number tells apart several
        /// probes in one member. Property getters add _get, as in JsMsgObject_EncodedLength_get_1.
        /// </summary>
        internal const string
            CompHandshakeFactory_GetInstance_1 =
                "XMS_MFP_1";

        internal const string
            JsJmsMessageFactory_GetInstance_1 =
                "XMS_MFP_2";

        internal const string
            JsMessageFactory_JsMessageFactory_1 =
                "XMS_MFP_3";

        internal const string
            TrmMessageFactory_TrmMessageFactory_1 =
                "XMS_MFP_4";

        /// <summary>
        /// This and the next two are the probes CompHandshakeImpl passes for CompData,
        /// CompHandshakeData and CompStartHandshake. Keeping them distinct lets an FFDC record show
        /// which forwarding call to the schema manager threw.
        /// </summary>
        internal const string
            CompHandshakeImpl_CompData_1 =
                "XMS_MFP_5";

        internal const string
            CompHandshakeImpl_CompHandshakeData_1 =
                "XMS_MFP_6";

        internal const string
            CompHandshakeImpl_CompStartHandshake_1 =
                "XMS_MFP_7";

        internal const string
            JsApiHdrsImpl_JmsXAppId_get_1 =
                "XMS_MFP_8";

        internal const string
            JsHdrsImpl_ExceptionInserts_get_1 =
                "XMS_MFP_9";

        internal const string
            JsMessageFactoryImpl_JmsFactoryInstance_1 =
                "XMS_MFP_10";

        internal const string
            JsMessageImpl_CreateNew_1 =
                "XMS_MFP_11";

        internal const string
            JsMessageImpl_JmsFactory_1 =
                "XMS_MFP_12";

        internal const string
            JsMessageImpl_TrmFactory_1 =
                "XMS_MFP_13";

        internal const string
            JsMsgObject_Copy_1 =
                "XMS_MFP_14";

        internal const string
            JsMsgObject_Encode_1 =
                "XMS_MFP_15";

        /// <summary>
        /// Two labels for one member, Encode_1 and Encode_2, keep separate probe points in that
        /// member apart in FFDC output.
        /// </summary>
        internal const string
            JsMsgObject_Encode_2 =
                "XMS_MFP_16";

        internal const string
            JsMsgObject_EncodedLength_get_1 =
                "XMS_MFP_17";

        internal const string
            JsMsgObject_EncodePart_1 =
                "XMS_MFP_18";

        internal const string
            JsMsgObject_EncodePart_2 =
                "XMS_MFP_19";

        internal const string
            JsMsgObject_EncodingSchemas_get_1 =
                "XMS_MFP_20";

        internal const string
            JsMsgObject_Flatten_1 =
                "XMS_MFP_21";

        internal const string
            JsMsgObject_Flatten_2 =
                "XMS_MFP_22";

        internal const string
            JsMsgObject_InitializePart_1 =
                "XMS_MFP_23";

        /// <summary>
        /// The JsMsgPart Get and Set probes come in matching pairs for boolean, choice, plain, int,
        /// long and part fields.
        /// </summary>
        internal const string
            JsMsgPart_GetBooleanField_1 =
                "XMS_MFP_24";

        internal const string
            JsMsgPart_GetChoiceField_1 =
                "XMS_MFP_25";

        internal const string
            JsMsgPart_GetField_1 =
                "XMS_MFP_26";

        internal const string
            JsMsgPart_GetIntField_1 =
                "XMS_MFP_27";

        internal const string
            JsMsgPart_GetLongField_1 =
                "XMS_MFP_28";

        internal const string
            JsMsgPart_GetPart_1 =
                "XMS_MFP_29";

        internal const string
            JsMsgPart_SetBooleanField_1 =
                "XMS_MFP_30";

        internal const string
            JsMsgPart_SetChoiceField_1 =
                "XMS_MFP_31";

        internal const string
            JsMsgPart_SetField_1 =
                "XMS_MFP_32";

        internal const string
            JsMsgPart_SetIntField_1 =
                "XMS_MFP_33";

        internal const string
            JsMsgPart_SetLongField_1 =
                "XMS_MFP_34";

        internal const string
            JsMsgPart_SetPart_1 =
                "XMS_MFP_35";

        /// <summary>
        /// Values XMS_MFP_1 to XMS_MFP_36 run in declaration order, and the groups below carry the
        /// count on.
        /// </summary>
        internal const string
            SchemaManager_Init_1 =
                "XMS_MFP_36";

        //SIB



        internal const string
            JsMessageHandleFactory_CreateFactoryInstance_1 =
                "XMS_MFP_37";

        internal const string
            JsMsgObject_GetPart_1 = "XMS_MFP_38";

        //WMQI

        internal const string
            WmqiApiHdrsImpl_JmsXAppId_get_1 =
                "XMS_MFP_39";

        /// <summary>
        /// The Wmqi probes sit beside Js ones of matching shape, such as WmqiMsgObject_Encode_1
        /// next to JsMsgObject_Encode_1, but carry their own values so FFDC output tells the two
        /// families apart.
        /// </summary>
        internal const string
            WmqiHdrsImpl_ExceptionInserts_get_1 =
                "XMS_MFP_40";

        internal const string
            WmqiMessageFactoryImpl_JmsFactoryInstance_1 =
                "XMS_MFP_41";

        internal const string
            WmqiMessageImpl_CreateNew_1 =
                "XMS_MFP_42";

        internal const string
            WmqiMessageImpl_JmsFactory_1 =
                "XMS_MFP_43";

        internal const string
            WmqiMessageImpl_TrmFactory_1 =
                "XMS_MFP_44";

        internal const string
            WmqiMsgObject_Copy_1 =
                "XMS_MFP_45";

        internal const string
            WmqiMsgObject_Encode_1 =
                "XMS_MFP_46";

        internal const string
            WmqiMsgObject_Encode_2 =
                "XMS_MFP_47";

        internal const string
            WmqiMsgObject_EncodedLength_get_1 =
                "XMS_MFP_48";
        internal const string
            WmqiMsgObject_EncodingSchemas_get_1 =
                "XMS_MFP_49";

        internal const string
            WmqiMsgObject_InitializePart_1 =
                "XMS_MFP_50";

        internal const string
            WmqiMessageHandleFactory_CreateFactoryInstance_1 =
                "XMS_MFP_51";

        internal const string
            WmqiMsgObject_GetPart_1 =
                "XMS_MFP_52";

        internal const string
            WmqiMessageFactory_WmqiMessageFactory_1 =
                "XMS_MFP_53";

        internal const string
            SchemaManager_GetEncodedSchemasBySchemaIDs_1 =
                "XMS_MFP=54";

        /// <summary>
        /// Later additions take the next number after the highest in use, as XMS_MFP_55 to
        /// XMS_MFP_57 do, rather than a number inside an earlier group.
        /// </summary>
        internal const string
            JsMsgObject_JsMsgObject_1 =
                "XMS_MFP_55";

        internal const string
            JsMessageFactoryImpl_CreateInboundJsMessage_1 =
                "XMS_MFP_56";

        /// <summary>
        /// A new probe needs a string that no other constant here holds. Today no two values
        /// repeat, which is what makes a probe id in an FFDC record point to one site.
        /// </summary>
        internal const string JsMsgObject_InitializePart_2 = "XMS_MFP_57";
    }
}
