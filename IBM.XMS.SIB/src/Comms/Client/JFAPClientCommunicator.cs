using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.SIB.JFAP;

namespace IBM.XMS.SIB.Comms.Client
{

/// <summary>
/// Acts as the client end half of a JFAP conversation between the .NET client and the server
/// code.
/// </summary>
///
internal class JFAPClientCommunicator : JFAPCommunicator
{

    /// <summary>
    /// Create an instance of the ClientCommunicator class.
    /// </summary>
    /// 
    public JFAPClientCommunicator() : base()
    {
        
    }
    
    /// <summary>
    /// Attach a new ClientConversationState to this conversation.
    /// </summary>
    ///
    protected override void CreateConversationState()
    {
        // This replaces any state already attached. The base class caches its state on first use,
        // so running this after that leaves the old object in use there.
        Conversation.Attachment = new ClientConversationState();

        // Create a new link level state object.
        ClientLinkLevelState llState = (ClientLinkLevelState)
                    Conversation.LinkLevelAttachment;
        // Keeps an existing link level state, which is shared by the whole link, and only creates
        // one if none exists.
        if (llState == null)
        {
            Conversation.LinkLevelAttachment = new ClientLinkLevelState();
        }
    }
    

} // End class ClientCommunicator

} // End namespace IBM.XMS.SIB.Comms.Client
