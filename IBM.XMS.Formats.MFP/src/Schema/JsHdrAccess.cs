using System;
using System.IO;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;

namespace IBM.XMS.Formats.MFP.Schema
{
    /// <summary>
    /// The header part of a SIB message: the fields the messaging engine reads on every message,
    /// the JsHdr2 part with the rest of the header, and, for an application message, the JsApi part.
    /// The payload travels in a separate JsPayload part.
    /// </summary>
    /// <remarks>
    /// Accessors (JsHdrsImpl, JsMessageFactoryImpl): 0 discriminator, 1 arrival timestamp, 2 system
    /// message source UUID, 3 system message value, 4 security user id, 5 user id sent by the
    /// system, 6 MessageType, 7 subtype (the JmsBodyType of a JMS message), 8 the JsHdr2 part, 9 the
    /// JsApi part, 10 the choice holding it (0 none, 1 an application message).
    /// </remarks>
    sealed class JsHdrAccess
    {
        public static JsHdrSchema schema = new JsHdrSchema();
    }

    sealed class JsHdrSchema : JSchema
    {
        public JsHdrSchema()

            : base((JSType)JSParser.Parse(new StringReader(schemaStr_)), false)
        {
        }

        private const String schemaStr_ =
          "com.ibm.ws.sib.mfp.schema.JsHdr: [" +
          "  discriminator: string," +
          "  arrivalTimestamp: long," +
          "  systemMessageSourceUuid: hexBinary," +
          "  systemMessageValue: long," +
          "  securityUserid: string," +
          "  securitySentBySystem: boolean," +
          "  messageType: byte," +
          "  subtype: byte," +
          "  hdr2: Dynamic," +
          "  api: {" +
          "    empty: []" +
          " |" +
          "    data: [" +
          "      value: Dynamic" +
          "    ]" +
          "  }" +
          "]";
    }
}
