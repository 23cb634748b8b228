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
    /// <complexType name="JmsBytesBody">
    ///     <choice name="body">
    ///         <sequence name="empty"/>
    ///         <sequence name="data">
    ///             <element name="value" type="hexBinary"/>
    ///         </sequence>
    ///     </choice>
    /// </complexType>
    /// </schema>    
    /// </summary>
    sealed class JmsBytesBodyAccess
    {
        // class init
        //   

        public static JmsBytesBodySchema schema = new JmsBytesBodySchema();

        // accessor

        public const int BODY = 1;

        /// <summary>
        /// Choice variant numbers for the body: 0 is the empty branch and 1 the data branch, in the
        /// order they appear in the schema text.
        /// </summary>
        public const int IS_BODY_EMPTY = 0;

        public const int IS_BODY_DATA = 1;

        /// <summary>
        /// Value field inside the data branch; the bytes are held as hexBinary.
        /// </summary>
        public const int BODY_DATA_VALUE = 0;
    }

    /// <summary>
    /// <schametaschema>3.0</schametaschema>
    /// <schema targetNamespace="com.ibm.ws.sib.mfp.schema">
    /// <complexType name="JmsBytesBody">
    ///     <choice name="body">
    ///         <sequence name="empty"/>
    ///         <sequence name="data">
    ///             <element name="value" type="hexBinary"/>
    ///         </sequence>
    ///     </choice>
    /// </complexType>
    /// </schema>    
    /// </summary>
    sealed class JmsBytesBodySchema : JSchema
    {
        public JmsBytesBodySchema()

            : base((JSType)JSParser.Parse(new StringReader(schemaStr_)), false)
        {
        }

        /// <summary>
        /// This text is parsed once, when the static schema field is first initialised; a parse
        /// failure there makes the Access class's type initialiser fail.
        /// </summary>
        private const String schemaStr_ =
          "com.ibm.ws.sib.mfp.schema.JmsBytesBody: [" +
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
