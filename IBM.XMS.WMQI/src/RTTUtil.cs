/*
 * Two static helpers: one builds a 20-character random string of digits and ASCII letters, and the
 * other looks up a parameter value by feature and parameter name in a feature table, as the
 * multicast configuration code does.
 */
using System;
using System.Text;
using IBM.XMS.Formats.MFP.WMQI;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
    internal class RTTUtil
    {
        public static string CreateUnlikelyString()
        {
            string result;

            Random prng = new Random();

            byte[] bytes = new byte[20];


            System.Text.StringBuilder builder =
                   new System.Text.StringBuilder(bytes.Length);

            prng.NextBytes(bytes);

            for (int i = 0; i < bytes.Length; i++)
            {
                // Each byte becomes a value from 0 to 61. For example, byte 1 gives 65536 % 62 =
                // 2, which the first branch turns into '2'.
                int n = (bytes[i] << 16) % 62;

                if (n < 10)
                {
                    builder.Append((char)(48 + n));
                }
                else if (n < 36)
                {
                    // 10–35 map to 'A'–'Z' and 36–61 to 'a'–'z'.
                    builder.Append((char)(65 + n - 10));
                }
                else
                {
                    builder.Append((char)(97 + n - 36));
                }
            }

            result = builder.ToString();

            return result;
        }

        public static String GetFeatureParam (
            IWmqiTable featureTable,
            String featureName,
            String paramName)
        {
            for (int i = 0; i < featureTable.Count; i++)
            {
                // Rows hold feature name, parameter name and value in columns 0, 1 and 2. The
                // first matching row wins, and null means no row matched.
                if ((string)featureTable[i, 0] == featureName &&
                    (string)featureTable[i, 1] == paramName)
                {
                    return (string)featureTable[i, 2];
                }
            }
            return null;
        }
    }
}
