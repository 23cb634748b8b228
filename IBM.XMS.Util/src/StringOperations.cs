using System;
using System.Text;

namespace IBM.XMS.Util
{
   /// <summary> General utility methods for dealing with strings
   /// 
   /// 
   /// </summary>

   public class StringOperations
   {
      /// <summary> 
      ///  general method for escaping characters which are illegal for use in JSON syntax
      /// </summary>
      /// <param name="beans">  string to escape
      /// 
      /// </param>
      public static System.String EscapeString(System.String beans)
      {
         StringBuilder builder = new StringBuilder();
         char test = '0';
         System.String hexPair = null;

         // A null input gives an empty string rather than an exception.
         if (beans == null)
         {
            return "";
         }

         char[] charArray;

         foreach (char c in (charArray = beans.ToCharArray()))
         {
            test = c;

            switch (test)
            {
               case '"':
               case ':':
               case ';':
               case '\\':
                  // encode special control characters (" : ; \) using unicode notation
                  hexPair = "0000" + ((int)test).ToString("x");
                  // Prefixing four zeros and keeping the last four characters pads to four hex
                  // digits; a char never needs more than four.
                  builder.Append("\\u" + hexPair.Substring(hexPair.Length - 4, (hexPair.Length) - (hexPair.Length - 4)));
                  continue;
               default:
                  break;
            }


            // other non displayable characters are encoded in hex using unicode notation
            if (test < ' ' || test > '~')
            {
               hexPair = "0000" + ((int)test).ToString("x");
               builder.Append("\\u" + hexPair.Substring(hexPair.Length - 4, (hexPair.Length) - (hexPair.Length - 4)));
            }
            else
               builder.Append(test);
         }

         return builder.ToString();
      }
   }
}
