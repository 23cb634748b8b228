namespace IBM.XMS.WMQI
{
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Comms;

 /****************************************************************************
  *                                                                          *
  * IClientConnection interface to be implemented by the client connection   *
  *                                                                          *
  **************************************************************************/
    internal interface IClientConnection : ICommsConnection
    {

        /// <summary>
        /// Connect the underlying stream.
        /// </summary>
        void Connect();

        /// <summary>
        /// Gets/sets the SiCoreConnection this ClientConnection delegates to.
        /// </summary>
        ISICoreConnection CoreConnection {get; set;}

        /// <summary>
        /// Terminates all conversations on this channel.
        /// </summary>
        void Close();

    }
}
