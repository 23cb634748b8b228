/*
 * Names the negative error codes that a REPLY message carries. The numbers are fixed, so members
 * must not be renumbered. Some values, such as -6 and -8 to -14, have no member; casting one of
 * them to this enum still succeeds but gives a value with no name.
 */
namespace IBM.XMS.WMQI
{

using System;

    /// <summary>
    /// Enum type defining the error codes returned in the REPLY message.
    /// </summary>
    internal enum RTTErrorCode
    {
        ErrorConnectionDropped = -5,
        ErrorSubscribeNotAuthorized = -7,
        ErrorInvalidSubjectSyntax = -15,
        ErrorInvalidQuerySyntax = -16,
        ErrorInvalidSubscriptionMode = -17,
        ErrorSecurityGeneral = -18,
        ErrorDurableServiceTempUnavailable = -19,
        ErrorInvalidReconnId = -20,
        ErrorPFSProblem = -21 ,
        ErrorInvalidCPId = -22,
        ErrorDuplicateCPId = -23 ,
        ErrorIllegalState = -24 ,
        ErrorDSNotExist = -25 ,
        ErrorNoMatchSpace = -26 ,
        ErrorNoDurableSubs = -27 ,
        ErrorBrokerError = -28 ,
        ErrorNonJMSTopic = -29 ,
        ErrorConnectionMonitorTimeout = -30
    }
}
