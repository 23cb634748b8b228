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
    /// <complexType name="JmsTextBody">
    ///     <choice name="body">
    ///         <sequence name="empty"/>
    ///         <sequence name="data">
    ///             <element name="value" type="string"/>
    ///         </sequence>
    ///     </choice>
    /// </complexType>
    /// </schema>
    /// </summary>
    sealed class JmsTextBodyAccess
    {
        // class init
        //   

        public static JmsTextBodySchema schema = new JmsTextBodySchema();

        // accessor

        public const int BODY = 1;

        /// <summary>
        /// Variant 0 is the empty branch and 1 the data branch, so an empty body and an empty
        /// string are different states.
        /// </summary>
        public const int IS_BODY_EMPTY = 0;

        public const int IS_BODY_DATA = 1;

        /// <summary>
        /// The string value is field 0 of the data branch.
        /// </summary>
        public const int BODY_DATA_VALUE = 0;
    }

    /// <summary>
    /// <schametaschema>3.0</schametaschema>
    /// <schema targetNamespace="com.ibm.ws.sib.mfp.schema">
    /// <complexType name="JmsTextBody">
    ///     <choice name="body">
    ///         <sequence name="empty"/>
    ///         <sequence name="data">
    ///             <element name="value" type="string"/>
    ///         </sequence>
    ///     </choice>
    /// </complexType>
    /// </schema>
    /// </summary>
    sealed class JmsTextBodySchema : JSchema
    {

        public JmsTextBodySchema()

            : base((JSType)JSParser.Parse(new StringReader(schemaStr_)), false)
        {
        }

        /// <summary>
        /// Parsed once, when the static schema field is first initialised.
        /// </summary>
        private const String schemaStr_ =
          "com.ibm.ws.sib.mfp.schema.JmsTextBody: [" +
          "  body: {" +
          "    empty: []" +
          " |" +
          "    data: [" +
          "      value: string" +
          "    ]" +
          "  }" +
          "]";
    }
}
