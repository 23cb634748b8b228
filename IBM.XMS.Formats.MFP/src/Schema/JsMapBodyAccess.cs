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
    /// <complexType name="JmsMapBody">
    ///     <choice name="body">
    ///         <sequence name="empty"/>
    ///         <sequence name="data">
    ///             <element name="entry" minOccurs="0" maxOccurs="unbounded">
    ///                 <complexType>
    ///                     <sequence>
    ///                         <element name="name" type="string"/>
    ///                         <element name="value" type="anySimpleType"/>
    ///                     </sequence>
    ///                 </complexType>
    ///             </element>
    ///         </sequence>
    ///     </choice>
    /// </complexType>
    /// </schema>
    /// </summary>
    sealed class JmsMapBodyAccess
    {
        // class init
        //    

        public static JmsMapBodySchema schema = new JmsMapBodySchema();

        // accessor

        public const int BODY = 2;

        /// <summary>
        /// Variant 0 is the empty branch and 1 the data branch holding the repeated entries.
        /// </summary>
        public const int IS_BODY_EMPTY = 0;

        public const int IS_BODY_DATA = 1;

        /// <summary>
        /// Name and value are the 0th and 1st fields of each repeated entry, in the order the
        /// schema text gives them.
        /// </summary>
        public const int BODY_DATA_ENTRY_NAME = 0;

        public const int BODY_DATA_ENTRY_VALUE = 1;
    }

    /// <summary>
    /// <schametaschema>3.0</schametaschema>
    /// <schema targetNamespace="com.ibm.ws.sib.mfp.schema">
    /// <complexType name="JmsMapBody">
    ///     <choice name="body">
    ///         <sequence name="empty"/>
    ///         <sequence name="data">
    ///             <element name="entry" minOccurs="0" maxOccurs="unbounded">
    ///                 <complexType>
    ///                     <sequence>
    ///                         <element name="name" type="string"/>
    ///                         <element name="value" type="anySimpleType"/>
    ///                     </sequence>
    ///                 </complexType>
    ///             </element>
    ///         </sequence>
    ///     </choice>
    /// </complexType>
    /// </schema>
    /// </summary>
    sealed class JmsMapBodySchema : JSchema
    {

        public JmsMapBodySchema()

            : base((JSType)JSParser.Parse(new StringReader(schemaStr_)), false)
        {
        }

        /// <summary>
        /// The *( ... )* form marks entry as repeating zero or more times, so a data body may hold
        /// no entries at all.
        /// </summary>
        private const String schemaStr_ =
          "com.ibm.ws.sib.mfp.schema.JmsMapBody: [" +
          "  body: {" +
          "    empty: []" +
          " |" +
          "    data: [" +
          "      *(" +
          "        entry: [" +
          "          name: string,"  +
          "          value: anySimpleType" +
          "        ]" +
          "      )*" +
          "    ]" +
          "  }" +
          "]";
    }
}
