/*
 * Holds a property key name and value as one mutable pair, returned by the validators'
 * FromCanonical and ToCanonical conversions, and defines the domain ids that choose which key name
 * and value table those conversions use.
 */
using System;
using IBM.XMS;
using IBM.WMQ;

namespace IBM.XMS.WMQ
{
    [Serializable]
    public class WMQPropertyValidatorDataType
    {
        /// <summary>
        /// Domain ids run 1 to 4; they are not bit flags to combine.
        /// </summary>
        public static readonly int MQXMS_PROPERTY_DOMAIN_ADMIN = 0x00000001;
        public static readonly int MQXMS_PROPERTY_DOMAIN_SHORTADMIN = 0x00000002;
        public static readonly int MQXMS_PROPERTY_DOMAIN_URI = 0x00000003;
        /// <summary>
        /// For the canonical id, the validators skip their value tables and return the value
        /// unchanged.
        /// </summary>
        public static readonly int MQXMS_PROPERTY_DOMAIN_CANONICAL = 0x00000004;

        public WMQPropertyValidatorDataType(String name, Object value)
        {
            this.name = name;
            this.value = value;
        }

        private String name;
        private Object value;
        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        public Object Value
        {
            get { return value; }
            // The setter's implicit parameter is also called value, so this.value is needed to
            // reach the field.
            set { this.value = value; }
        }
    }
}
