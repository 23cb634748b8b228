/*
 * Read-only holder for a connection's endpoint, transport chain and optional local address, all
 * set once in a constructor. It has no setters, so the values cannot change after construction.
 */
using System.IO.Compression;
using System.Net;

namespace IBM.XMS.Comms
{
	public class ConnectionProperties
	{
		private EndPoint endPoint_;
		private TransportChain transport_;
        private string localAddress_;

		// assorted properties
		public ConnectionProperties(EndPoint endPoint, TransportChain transport)
		{
			endPoint_ = endPoint;
			transport_ = transport;
		}

        public ConnectionProperties(EndPoint endPoint, TransportChain transport, 
                                    string localAddress)
        {
            endPoint_ = endPoint;
            transport_ = transport;
            this.localAddress_ = localAddress;
        }

		public EndPoint EndPoint
		{
			get
			{
				return endPoint_;
			}
		}

		public TransportChain Transport
		{
			get
			{
				return transport_;
			}
		}

        /// <summary>
        /// Returns null when the object was built without a local address.
        /// </summary>
        public string LocalAddress
        {
            get
            {
                return localAddress_;
            }
        }
	}
}
