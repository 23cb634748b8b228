/*
 * Gives each context factory kind a fixed integer code.
 */
using IBM.XMS.Util;

namespace IBM.XMS.Admin
{
  internal enum ContextFactoryType
  {
    /// <summary>
    /// Zero is the enum's default value, so an unset field reads Unspecified.
    /// </summary>
    Unspecified = 0,
    FileSystem = 1,
    LDAP = 2,
    Webservice = 3
  }
}
