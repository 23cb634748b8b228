using System;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// Utility class to handle the SIB provider endpoints in WPM.
    /// The list of endpoints is a comma-separated list of endpoints as eg
    /// "host:port:chain", or "[hostIPv6]:port:chain".
    /// </summary>
    internal class WpmEndpoints
    {
        private static WpmEndpoint defaultEndpoint;

        static WpmEndpoints()
        {
            defaultEndpoint = new WpmEndpoint("127.0.0.1", null, null);
        }    

        internal static WpmEndpoint DefaultEndpoint
        {
            get { return defaultEndpoint; }
        }


        /// <summary>
        /// Converts and validates the endpoints' string into the canonical form:
        /// 
        /// {hostname-1}:{port-1}:{protocol-1},{hostname-2}:{port-2}:{protocol-2},...
        /// 
        ///</summary>
        ///<param name="input"></param>
        ///<returns></returns>
        internal static string Canonicalize(string input)
        {

            // Have to take into account leading / trailing white space
            if (input != null)
                input = input.Trim();

            if (input == null || input.Equals(""))
            {
                return DefaultEndpointAsString;
            }

            // It's got a value. Loop through the list, appending elements
            // to the output string as they're parsed & sanity-checked.

            System.Text.StringBuilder buf = new System.Text.StringBuilder();

            // An empty entry, as in "a,,b", becomes a full default localhost endpoint rather than
            // being skipped; any invalid entry throws and stops the whole list.
            String[] parts = (input).Split(new Char[] { ',' });

            for (int i = 0; i < parts.Length; i++)
            {
                WpmEndpoint newEndpointElement = new WpmEndpoint(parts[i]);

                if (i > 0)
                    buf.Append(",");

                buf.Append(newEndpointElement.ToString());
            }
    
            return buf.ToString();
        }

        internal static WpmEndpoint FirstEndpoint(string input)
        {
            input = Canonicalize(input);
            string[] parts = (input).Split(new Char[] { ',' });
            // Parsing canonical output again is lossless because ToString brackets IPv6 hosts and
            // always writes port and chain.
            return new WpmEndpoint(parts[0]);
        }

        /// <summary>
        /// Get the default value
        /// </summary>
        internal static String DefaultEndpointAsString
        {
            get { return defaultEndpoint.ToString(); }
        }
    }
}
