using System;
using System.IO;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;

namespace IBM.XMS.Formats.MFP.Schema
{
    /// <summary>
    /// The payload part of a SIB message: its format string and, when the message has a body, the
    /// body part (one of the Jms*Body schemas).
    /// </summary>
    /// <remarks>
    /// Accessors: 0 format (MfpConstants.PAYLOAD_Format), 1 the body part, 2 the choice holding it
    /// (0 no body, 1 a body).
    /// </remarks>
    sealed class JsPayloadAccess
    {
        public static JsPayloadSchema schema = new JsPayloadSchema();
    }

    sealed class JsPayloadSchema : JSchema
    {
        public JsPayloadSchema()

            : base((JSType)JSParser.Parse(new StringReader(schemaStr_)), false)
        {
        }

        private const String schemaStr_ =
          "com.ibm.ws.sib.mfp.schema.JsPayload: [" +
          "  format: string," +
          "  payload: {" +
          "    empty: []" +
          " |" +
          "    data: [" +
          "      value: Dynamic" +
          "    ]" +
          "  }" +
          "]";
    }
}
