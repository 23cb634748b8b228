using System;
using System.IO;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;

namespace IBM.XMS.Formats.MFP.Schema
{
    /// <summary>
    /// The API part of a SIB application message (part 9 of JsHdr): message and correlation ids,
    /// user id, connection UUID, reply and report options and the property lists.
    /// </summary>
    /// <remarks>
    /// The accessors the API classes use (JsApiHdrsImpl, JsApiMessageImpl, JsJmsMessageImpl,
    /// MfpConstants.API_*) follow from the order below, fields first: 0 message id, 1-2 correlation
    /// id (string or bytes), 3 user id, 4 connection UUID, 5-8 reply discriminator, priority,
    /// reliability and time to live, 9-15 report exception, PAN, NAN, pass message id, pass
    /// correlation id, discard and feedback, 36-43 the keys and values of the JMS system, JMS user,
    /// other user and system context properties. Then the choices, 0 always meaning "not set":
    /// 45 correlation id (1 string, 2 bytes), 46 connection UUID, 47-50 the reply options, 51-57
    /// the report options. Slots 16-35 and 44, under choices 58-60, are not used by the client;
    /// they stand so that the numbers above come out, and stay unset.
    /// </remarks>
    sealed class JsApiAccess
    {
        public static JsApiSchema schema = new JsApiSchema();
    }

    sealed class JsApiSchema : JSchema
    {
        public JsApiSchema()

            : base((JSType)JSParser.Parse(new StringReader(schemaStr_)), false)
        {
        }

        private const String schemaStr_ =
          "com.ibm.ws.sib.mfp.schema.JsApi: [" +
          "  messageId: hexBinary," +
          "  correlationId: {" +
          "    empty: []" +
          " |" +
          "    stringValue: [ value: string ]" +
          " |" +
          "    binaryValue: [ value: hexBinary ]" +
          "  }," +
          "  userid: string," +
          "  connectionUuid: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: hexBinary ]" +
          "  }," +
          "  replyDiscriminator: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: string ]" +
          "  }," +
          "  replyPriority: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: int ]" +
          "  }," +
          "  replyReliability: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: byte ]" +
          "  }," +
          "  replyTimeToLive: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: long ]" +
          "  }," +
          "  reportException: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: byte ]" +
          "  }," +
          "  reportPAN: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: boolean ]" +
          "  }," +
          "  reportNAN: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: boolean ]" +
          "  }," +
          "  reportPassMsgId: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: boolean ]" +
          "  }," +
          "  reportPassCorrelId: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: boolean ]" +
          "  }," +
          "  reportDiscardMsg: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: boolean ]" +
          "  }," +
          "  reportFeedback: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: byte ]" +
          "  }," +
          "  reserved58: {" +
          "    empty: []" +
          " |" +
          "    value: [" +
          "      slot16: hexBinary," +
          "      slot17: hexBinary," +
          "      slot18: hexBinary," +
          "      slot19: hexBinary," +
          "      slot20: hexBinary," +
          "      slot21: hexBinary," +
          "      slot22: hexBinary," +
          "      slot23: hexBinary," +
          "      slot24: hexBinary," +
          "      slot25: hexBinary" +
          "    ]" +
          "  }," +
          "  reserved59: {" +
          "    empty: []" +
          " |" +
          "    value: [" +
          "      slot26: hexBinary," +
          "      slot27: hexBinary," +
          "      slot28: hexBinary," +
          "      slot29: hexBinary," +
          "      slot30: hexBinary," +
          "      slot31: hexBinary," +
          "      slot32: hexBinary," +
          "      slot33: hexBinary," +
          "      slot34: hexBinary," +
          "      slot35: hexBinary" +
          "    ]" +
          "  }," +
          "  jmsSystemPropertyKeys: *( string )*," +
          "  jmsSystemPropertyValues: *( anySimpleType )*," +
          "  jmsUserPropertyKeys: *( string )*," +
          "  jmsUserPropertyValues: *( anySimpleType )*," +
          "  otherUserPropertyKeys: *( string )*," +
          "  otherUserPropertyValues: *( anySimpleType )*," +
          "  systemContextKeys: *( string )*," +
          "  systemContextValues: *( anySimpleType )*," +
          "  reserved60: {" +
          "    empty: []" +
          " |" +
          "    value: [ slot44: hexBinary ]" +
          "  }" +
          "]";
    }
}
