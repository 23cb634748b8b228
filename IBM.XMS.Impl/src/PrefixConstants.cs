namespace IBM.XMS.Impl
{
    /// <summary>
    /// This class contains constants for various prefixes used in the two
    /// JMS Message Implementations. It has been added to the Impl
    /// namespace so that it is not visible in the API.
    /// </summary>
    public class PrefixConstants
    {
        public const string PREFIX_NULL       = "NULL" ;
        public const string PREFIX_BOOLEAN    = "BOOL" ;
        public const string PREFIX_INT        = "INT"  ;
        public const string PREFIX_BYTE       = "BYTE" ;
        public const string PREFIX_SHORT      = "SHORT"; 
        public const string PREFIX_STRING     = "STRING"; 
        public const string PREFIX_SINGLE     = "FLOAT"; 
        public const string PREFIX_DOUBLE     = "DOUBLE"; 
        public const string PREFIX_LONG       = "LONG"; 

        /// <summary>
        /// Joins a type prefix to a name, as in INT_ for an integer.
        /// </summary>
        public const string PREFIX_SEPARATOR  = "_";
        /// <summary>
        /// Separates path elements, chosen as "&lt;#&gt;" so it is unlikely to occur inside names.
        /// </summary>
        public const string PATH_ELEMENT_SEPARATOR = "<#>";
    }
}
