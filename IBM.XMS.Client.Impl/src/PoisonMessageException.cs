/*
 * Defines a serializable XMSException subtype whose two constructors pass a reason, and optionally
 * an error code, straight to the base exception.
 */
using System;
using System.Resources;
using System.Xml.Serialization;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.Impl
{	
	[Serializable()]
	public class PoisonMessageException : XMSException
	{

		public PoisonMessageException(String reason, String errorCode)
			: base(reason, errorCode)
		{
		}

		public PoisonMessageException(String reason)
			: base(reason)
		{
		}

    } // end of class  PoisonMessageException
}// end of namespace IBM.XMS.Client.Impl
