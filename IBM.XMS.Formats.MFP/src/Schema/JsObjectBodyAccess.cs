using System;
using System.IO;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;
using IBM.XMS.Formats.MFP;

namespace IBM.XMS.Formats.MFP.Schema
{
    /// <summary>
    /// <schametaschema>3.0</schametaschema>
    /// <schema targetNamespace="com.ibm.ws.sib.mfp.schema">
    /// <complexType name="JmsObjectBody">
    ///     <choice name="body">
    ///         <sequence name="empty"/>
    ///         <sequence name="data">
    ///             <element name="value" type="hexBinary"/>
    ///         </sequence>
    ///     </choice>
    /// </complexType>
    /// </schema>    
    /// </summary>
    sealed class JmsObjectBodyAccess
    {
        // class init
        //   

        public static JmsObjectBodySchema schema = new JmsObjectBodySchema();

        // accessor

        public const int BODY = 1;

        /// <summary>
        /// Variant 0 is the empty branch and 1 the data branch.
        /// </summary>
        public const int IS_BODY_EMPTY = 0;

        public const int IS_BODY_DATA = 1;

        /// <summary>
        /// The data branch holds one hexBinary value, the same layout as the bytes body.
        /// </summary>
        public const int BODY_DATA_VALUE = 0;
    }

    /// <summary>
    /// <schametaschema>3.0</schametaschema>
    /// <schema targetNamespace="com.ibm.ws.sib.mfp.schema">
    /// <complexType name="JmsObjectBody">
    ///     <choice name="body">
    ///         <sequence name="empty"/>
    ///         <sequence name="data">
    ///             <element name="value" type="hexBinary"/>
    ///         </sequence>
    ///     </choice>
    /// </complexType>
    /// </schema>    
    /// </summary>
    sealed class JmsObjectBodySchema : JSchema
    {

        public JmsObjectBodySchema()

            : base((JSType)JSParser.Parse(new StringReader(schemaStr_)), false)
        {
        }

        /// <summary>
        /// The layout is the same as JmsBytesBody; only the type name tells the two apart.
        /// </summary>
        private const String schemaStr_ =
          "com.ibm.ws.sib.mfp.schema.JmsObjectBody: [" +
          "  body: {" +
          "    empty: []" +
          " |" +
          "    data: [" +
          "      value: hexBinary" +
          "    ]" +
          "  }" +
          "]";
    }
}
