namespace IBM.XMS.WMQI
{

using System;

    /// <summary>
    /// Enum type defining the credential types
    /// </summary>
    internal enum CredentialType
    {
        /// <summary>
        /// Default value 0, used when no credential kind applies.
        /// </summary>
        Unknown,
        UserIdPasswd,
    }
}
