using System.Collections;

namespace IBM.XMS.Util
{
    /// <summary>
    /// This class defines all the ReadOnly XMSC Properties.
    /// No other value can be SET in Set Property method.
    /// </summary>
    public class XmsReadOnlyProps
    {
        /// <summary>
        /// The field is static, but each constructor call rebuilds it. The most recently built
        /// instance therefore replaces the set for all instances.
        /// </summary>
        private static Hashtable readOnlyProps_;
        private string[] propertyNames =
        {
            "JMS_IBM_ExceptionMessage",
            "JMS_IBM_System_MessageID",
            "XMSC_WPM_CONNECTION_PROTOCOL",
            "XMSC_WPM_HOST_NAME",
            "XMSC_WPM_ME_NAME",
            "XMSC_WPM_PORT" ,
            "XMSC_JMS_MAJOR_VERSION",
            "XMSC_JMS_MINOR_VERSION",
            "XMSC_JMS_VERSION",
            "XMSC_MAJOR_VERSION",
            "XMSC_MINOR_VERSION",
            "XMSC_PROVIDER_NAME",
            "XMSC_VERSION",
            // multicast starts here.
            "XMSC_IS_SUBSCRIPTION_MULTICAST",
            "XMSC_IS_SUBSCRIPTION_RELIABLE_MULTICAST",
            // multicast ends here
            "XMSC_NOLOCAL"
        };

        public XmsReadOnlyProps()
        {
            readOnlyProps_ = new Hashtable();
            for (int i = 0; i < propertyNames.Length; i++)
            {
                // Names are stored as values under index keys, so lookups scan all values. Each
                // call is linear in the list length.
                readOnlyProps_.Add(i, propertyNames[i]);
            }
        }

        /// <summary>
        /// Checks whether the named property is in the list of ReadOnly properties.
        /// </summary>
        /// <param name="propName">name of a property.</param>
        /// <returns>true if Property is ReadOnly else false.</returns>
        public bool isPropertyReadOnly(string propName)
        {
            // Matching is exact and case-sensitive. A null name returns false.
            return (readOnlyProps_.ContainsValue(propName));
        }
    }
}
