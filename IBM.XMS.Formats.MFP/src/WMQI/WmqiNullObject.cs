using System;
using IBM.XMS.Formats.JMF;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// A Wrapper class used to represent null Strings and Byte Arrays in MessageMaps.
    /// This class is required because the AnySimpleType<see cref="AnySimpleType"/> class
    /// does not handle null objects. Using this wrapper preserves the type information.
    /// </summary>
    class WmqiNullObject
    {

        /// <summary>
        /// Keeps the declared type so a null string can be told apart from a null byte array once
        /// stored in a map.
        /// </summary>
        private Type classType_;

        internal
            WmqiNullObject(Type obClassType)
        {
            classType_ = obClassType;
        }

        public Type ClassType
        {
            get
            {
                return classType_;
            }
        }
    }
}
