/*
 * Declares one operation: authorize a conversation with credentials within a timeout, giving an
 * int.
 */
namespace IBM.XMS.WMQI {
using System.Security;
using System.Security.Cryptography;
using IBM.XMS;

    interface Security {
       int Authorize( IConversation conversation,
                              Credentials credentials, long timeout );
    }
}
