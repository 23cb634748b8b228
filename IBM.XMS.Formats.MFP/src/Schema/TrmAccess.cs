using System;
using System.IO;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;

namespace IBM.XMS.Formats.MFP.Schema
{
    /// <summary>
    /// The TRM messages that flow once a connection is made, between messaging engines. A client
    /// builds none of them; SchemaManager registers the schema so that one received is known.
    /// </summary>
    sealed class TrmAccess
    {
        public static TrmSchema schema = new TrmSchema();
    }

    sealed class TrmSchema : JSchema
    {
        public TrmSchema()

            : base((JSType)JSParser.Parse(new StringReader(schemaStr_)), false)
        {
        }

        private const String schemaStr_ =
          "com.ibm.ws.sib.mfp.schema.Trm: [" +
          "  messageType: int," +
          "  data: hexBinary" +
          "]";
    }
}
