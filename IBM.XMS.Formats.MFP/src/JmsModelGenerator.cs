using System;

namespace IBM.XMS.Formats.MFP
{
    /// <summary>
    /// Class to manage and convert between the different representations of a JMS message.
    /// </summary>
    internal class JmsModelGenerator
    {

        /// <summary>
        /// These format strings contain a slash after "JMS:". The SIApiConstants strings do not, so
        /// the two sets never match each other.
        /// </summary>
        public const string JMS_FORMAT = @"JMS:";
        public const string JMS_FORMAT_BYTES = @"JMS:/bytes";
        public const string JMS_FORMAT_TEXT = @"JMS:/text";
        public const string JMS_FORMAT_OBJECT = @"JMS:/object";
        public const string JMS_FORMAT_STREAM = @"JMS:/stream";
        public const string JMS_FORMAT_MAP = @"JMS:/map";

        /// <summary>
        /// Convert a format string to a Jms body type. Default to the JmsBodyType.NULL type if unknown.
        /// </summary>
        public static JmsBodyType GetBodyType(string format)
        {
            // Unrecognised strings, including null and "JMS:", all yield Null.
            JmsBodyType bodyType = JmsBodyType.Null;
            if (format == JMS_FORMAT_BYTES)
            {
                bodyType = JmsBodyType.Bytes;
            }
            else if (format == JMS_FORMAT_TEXT)
            {
                bodyType = JmsBodyType.Text;
            }
            else if (format == JMS_FORMAT_OBJECT)
            {
                bodyType = JmsBodyType.Object;
            }
            else if (format == JMS_FORMAT_STREAM)
            {
                bodyType = JmsBodyType.Stream;
            }
            else if (format == JMS_FORMAT_MAP)
            {
                bodyType = JmsBodyType.Map;
            }
            else if (format == JMS_FORMAT)
            {
                bodyType = JmsBodyType.Null;
            }
            return bodyType;
        }

        /// <summary>
        /// Convert a Jms body type to a format string. Defaults to JmsBodyType.NULL
        /// </summary>
        public static string GetFormat(JmsBodyType bodyType)
        {
            // Any body type without a case, Null included, gets the bare "JMS:" format. That
            // format maps back to Null in GetBodyType.
            string format = JMS_FORMAT;
            switch (bodyType)
            {
                case JmsBodyType.Bytes:
                    format = JMS_FORMAT_BYTES;
                    break;
                case JmsBodyType.Text:
                    format = JMS_FORMAT_TEXT;
                    break;
                case JmsBodyType.Object:
                    format = JMS_FORMAT_OBJECT;
                    break;
                case JmsBodyType.Stream:
                    format = JMS_FORMAT_STREAM;
                    break;
                case JmsBodyType.Map:
                    format = JMS_FORMAT_MAP;
                    break;
            }

            return format;
        }
    }
}
