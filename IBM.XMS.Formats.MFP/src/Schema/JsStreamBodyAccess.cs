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
    /// <complexType name="JmsStreamBody">
    ///     <choice name="body">
    ///         <sequence name="empty"/>
    ///         <sequence name="data">
    ///             <element name="value" type="anySimpleType" minOccurs="0" maxOccurs="unbounded"/>
    ///         </sequence>
    ///     </choice>
    /// </complexType>
    /// </schema>    
    /// </summary>
    sealed class JmsStreamBodyAccess
    {
        // class init
        //   

        public static JmsStreamBodySchema schema = new JmsStreamBodySchema();

        // accessor

        public const int BODY = 1;

        /// <summary>
        /// Variant 0 is the empty branch and 1 the data branch.
        /// </summary>
        public const int IS_BODY_EMPTY = 0;

        public const int IS_BODY_DATA = 1;

        /// <summary>
        /// The stream's repeated value sits at field 0 of the data branch.
        /// </summary>
        public const int BODY_DATA_VALUE = 0;
    }

    /// <summary>
    /// <schametaschema>3.0</schametaschema>
    /// <schema targetNamespace="com.ibm.ws.sib.mfp.schema">
    /// <complexType name="JmsStreamBody">
    ///     <choice name="body">
    ///         <sequence name="empty"/>
    ///         <sequence name="data">
    ///             <element name="value" type="anySimpleType" minOccurs="0" maxOccurs="unbounded"/>
    ///         </sequence>
    ///     </choice>
    /// </complexType>
    /// </schema>    
    /// </summary>
    sealed class JmsStreamBodySchema : JSchema
    {

        public JmsStreamBodySchema()

            : base((JSType)JSParser.Parse(new StringReader(schemaStr_)), false)
        {
        }

        /// <summary>
        /// value repeats zero or more times, so the data branch can be present with no elements.
        /// </summary>
        private const String schemaStr_ =
          "com.ibm.ws.sib.mfp.schema.JmsStreamBody: [" +
          "  body: {" +
          "    empty: []" +
          " |" +
          "    data: [" +
          "      *(" +
          "        value: anySimpleType" +
          "      )*" +
          "    ]" +
          "  }" +
          "]";
    }
}
