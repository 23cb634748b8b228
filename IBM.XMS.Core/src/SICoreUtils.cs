using IBM.XMS.Util;

namespace IBM.XMS.Core
{
  /// <summary>
  /// Static helpers only; the private constructor blocks instances.
  /// </summary>
  public sealed class SICoreUtils
  {
    /// <summary>
    /// The maximum length of the destination prefix when string.Length is used.
    /// </summary>
    public const int DESTINATION_PREFIX_MAX_LENGTH = 12;

    private SICoreUtils() {}

    //------------------------------------------------------------------------
    // Method: SICoreUtils.IsDestinationPrefixValid
    //------------------------------------------------------------------------
    /// <summary>
    /// A static util method to determine if the dest prefix being used for
    /// temporary destinations etc is valid.
    /// 
    /// DestinationPrefix Syntax Rules:
    /// 1) Up to 12 characters
    /// 2) Permissible Characters: a-z, A-Z, / &amp;, ., 0-9
    /// 3) Case is significant
    /// </summary>
    /// <param name="destinationPrefix">The destination prefix</param>
    /// <returns>true if the prefix is null or valid, otherwise false</returns>
    //------------------------------------------------------------------------
    public static bool IsDestinationPrefixValid(string destinationPrefix)
    {
      // Assume all is ok for now
      bool valid = true;
      // First rule to check is that the prefix, if not null, must be less than the
      // max destiation prefix length.
      if (destinationPrefix != null)
      {
        // Counts UTF-16 code units, so the limit of 12 is in chars: "abc.def/GH&1" (12) passes, 13
        // fails.
        int length = destinationPrefix.Length;
        // An empty string passes with no loop run, and so does null, which skips every check.
        if (length > DESTINATION_PREFIX_MAX_LENGTH)
        {
          valid = false;
        }
        else
        {
          // Now check for valid characters.
          for (int i = 0; i < length && valid != false; i++)
          {
            char ch = destinationPrefix[i];
            if (ch >= 'A' && ch <= 'Z')
            {
              continue;
            }
            if (ch >= 'a' && ch <= 'z')
            {
              continue;
            }
            if (ch >= '0' && ch <= '9')
            {
              continue;
            }
            // Only these three punctuation marks are allowed; '-', '_' and space fail, and so does
            // any non-ASCII letter because the ranges are ASCII.
            if( '.' == ch || '/' == ch || '&' == ch )
            {
              continue;
            }
            // If we get here then the char is invalid
            valid = false;
          }
        }
      }
      return valid;
    }
  }
}
