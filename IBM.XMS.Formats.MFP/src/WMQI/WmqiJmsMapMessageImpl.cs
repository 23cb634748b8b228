using System;
using System.Collections;
using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP.Schema;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// WmqiJmsMapMessageImpl. Suitable for both inbound and outbound. Stores the message
    /// in meta-data form, handling access to and from this meta-data.
    /// </summary>
    class WmqiJmsMapMessageImpl : WmqiJmsMessageImpl, IJsJmsMapMessage
    {
        /// <summary>The map holding the message body</summary>
        private JsMsgMap bodyMap_ = null;

        /// <summary>
        /// Rough estimate at 60 per entry; a map with 3 entries gives 180. Reading BodyMap here
        /// builds the cached map if it was not built yet.
        /// </summary>
        protected override int GuessPayloadLength
        {
            get
            {
                IDictionary body = BodyMap;

                return body.Count * 60;
            }
        }

        /********************************************************************/
        /*                             Static Definitions                   */
        /********************************************************************/


        /// <summary>
        /// Definition of map valid entries, including name, type and mapping
        /// </summary>
        static private AnySimpleType mapMessageAccessor;

        /// <summary>
        /// Static initializer
        /// </summary>
        static
        WmqiJmsMapMessageImpl()
        {
            // Do type constructor
            mapMessageAccessor = new AnySimpleType(10);
            // Each simple type gets its own code pair; the stream accessor uses the same first
            // codes but a second code one lower, so the two tables must not be swapped.
            mapMessageAccessor.AddMapping(typeof(Boolean), 1, 1);
            mapMessageAccessor.AddMapping(typeof(Byte), 2, 2);
            mapMessageAccessor.AddMapping(typeof(Char), 4, 4);
            mapMessageAccessor.AddMapping(typeof(Double), 8, 8);
            mapMessageAccessor.AddMapping(typeof(Single), 7, 7);
            mapMessageAccessor.AddMapping(typeof(Int32), 5, 5);
            mapMessageAccessor.AddMapping(typeof(Int64), 6, 6);
            mapMessageAccessor.AddMapping(typeof(Int16), 3, 3);
            mapMessageAccessor.AddMapping(typeof(String), 9, 9);
            mapMessageAccessor.AddMapping(typeof(byte[]), 10, 10);
        }

        /********************************************************************/
        /*                    Constructor Section                           */
        /********************************************************************/

        internal
            WmqiJmsMapMessageImpl()
        {
        }

        // Create a new message: used by the factory CreateJmsMapMessage()
        internal
            WmqiJmsMapMessageImpl(
            int flag)
            : base(flag)
        {
            // Format and body type are set before ClearBody so the new message carries an empty
            // list in field 29, not an unset field.
            Format = "JMS:map";
            BodyType = JmsBodyType.Map;
            ClearBody();
        }

        // Use an already existing JMO structure (inbound)
        internal
            WmqiJmsMapMessageImpl(
            WmqiMsgObject inJmo)
            : base(inJmo)
        {
        }

        /********************************************************************/
        /*                    Data Section                           */
        /********************************************************************/

        // Accessor functions to message and header parts of the JMF object

        /// <summary>
        /// Gets the value (an IDictionary) of the map message body
        /// </summary>
        internal IDictionary
            BodyMap
        {
            get
            {
                // The map is built lazily from field 29 once and then cached; every later read and
                // write goes through the cache until ClearBody drops it.
                if (bodyMap_ == null)
                {
                    IList body = (IList)jmo_.GetField(29);
                    bodyMap_ = jmo_.CreateMsgMapFromTable(body, mapMessageAccessor, 0, 11);
                }

                return bodyMap_;
            }
        }

        /********************************************************************/
        /*                      Marshal and demarshal methods               */
        /********************************************************************/

        /// <summary>
        /// UpdateDataFields
        /// </summary>
        protected internal override void
            UpdateDataFields()
        {
            // Base fields are written first; the body is written back to field 29 only when the
            // cached map exists and was changed, so an untouched inbound body keeps its original
            // encoding.
            base.UpdateDataFields();

            if (bodyMap_ != null && bodyMap_.IsChanged)
            {
                jmo_.SetSimpleTypeMapField(bodyMap_, mapMessageAccessor, 29, 0);
            }
        }
        /********************************************************************/
        /*                      IJsJmsMessage Methods                       */
        /********************************************************************/

        /// <summary>
        /// ClearBody
        /// </summary>
        public override void
            ClearBody()
        {
            // The field is reset and the cache dropped together; keeping the old cache would let
            // UpdateDataFields write stale entries back over the empty list.
            jmo_.SetField(29, MessageImpl.EmptyList_);
            bodyMap_ = null;
        }

        /********************************************************************/
        /*                    API Methods Section                           */
        /********************************************************************/

        // IJsJmsMapMessage methods...

        /// <summary>
        /// public IEnumerator MapNames []
        /// </summary>
        public IEnumerator
            MapNames
        {
            get
            {
                return BodyMap.Keys.GetEnumerator();
            }
        }

        /// <summary>
        /// public object GetObject(string name) []
        /// </summary>
        public object
            GetObject(
            string name)
        {
            // Returns whatever the map holds for the name, including a WmqiNullObject for a null
            // string or byte array.
            return BodyMap[name];
        }

        /// <summary>
        /// public void SetBoolean(string name, bool value) []
        /// </summary>
        public void
            SetBoolean(
            string name,
            bool value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// public void SetByte(string name, byte value) []
        /// </summary>
        public void
            SetByte(
            string name,
            byte value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// public void SetShort(string name, short value) []
        /// </summary>
        public void
            SetShort(
            string name,
            short value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// public void SetChar(string name, char value) []
        /// </summary>
        public void
            SetChar(
            string name,
            char value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// public void SetInt(string name, int value) []
        /// </summary>
        public void
            SetInt(
            string name,
            int value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// public void SetLong(string name, long value) []
        /// </summary>
        public void
            SetLong(
            string name,
            long value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// public void SetFloat(string name, float value) []
        /// </summary>
        public void
            SetFloat(
            string name,
            float value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// public void SetDouble(string name, double value) []
        /// </summary>
        public void
            SetDouble(
            string name,
            double value)
        {
            BodyMap[name] = value;
        }

        /// <summary>
        /// public void SetString(string name, string value) []
        /// </summary>
        /// <remarks> Due to native language restrictions, null values are returned as a
        /// WmqiNullObject. The correct type of object can be determined
        /// by the ClassType property.
        /// </remarks>
        public void
            SetString(
            string name,
            string value)
        {
            // A null string is stored as a WmqiNullObject because the type accessor cannot handle
            // a bare null; the wrapper keeps the string type.
            BodyMap[name] = (value != null ? (object)value : (object)new WmqiNullObject(typeof(string)));
        }

        /// <summary>
        /// public void SetBytes(string name, byte[] value) []
        /// </summary>
        /// <remarks> Due to native language restrictions, null values are returned as a
        /// WmqiNullObject. The correct type of object can be determined
        /// by the ClassType property.
        /// </remarks>
        public void
            SetBytes(
            string name,
            byte[] value)
        {
            // Same as SetString: a null byte array is wrapped so its type survives in the map.
            BodyMap[name] = (value != null ? (object)value : (object)new WmqiNullObject(typeof(byte[])));
        }

        /// <summary>
        /// public void SetObject(string name, object value) []
        /// </summary>
        public void
            SetObject(
            string name,
            object value)
        {
            // Stored as given, with no null wrapping; the value is later encoded through the
            // accessor, which only has mappings for the simple types.
            BodyMap[name] = value;
        }

        /// <summary>
        /// public bool ItemExists(string name) []
        /// </summary>    
        public bool
            ItemExists(
            string name)
        {
            return BodyMap.Contains(name);
        }

    }
}
