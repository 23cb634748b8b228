using System;

namespace IBM.XMS.Comms  
{
	/// <summary>
	/// Summary description for ProbeIds.
	/// </summary>
	internal struct ProbeIds
	{

		#region MulticastFactory

		/// <summary>
		/// MulticastFactory probe ids.
		/// </summary>		
		internal const String MulticastFactory_GetInstance_1 = "XMS_COMMS_1";		

		#endregion

		#region HttpData

		/// <summary>
		/// HttpData probe ids.
		/// </summary>		
		internal const String HttpData_ParseHeader_1 = "XMS_COMMS_2";	

		#endregion

		#region HttpTunnel

		/// <summary>
		/// HttpTunnel probe ids
		/// </summary>		
		internal const String HttpTunnel_CreateSessionCookie_1 = "XMS_COMMS_3";		
		/// <summary>
		/// Ids follow on in sequence across regions; new ids take the next unused number.
		/// </summary>
		internal const String HttpTunnel_ParseCookies_1 = "XMS_COMMS_4";		
		internal const String HttpTunnel_ParseProperties_1 = "XMS_COMMS_5";

		#endregion

		#region HttpSocket

		/// <summary>
		/// HttpSocket probe ids
		/// </summary>		
		internal const String HttpChannel_Send_1 = "XMS_COMMS_6";		
		internal const String HttpChannel_Receive_1 = "XMS_COMMS_7";

		#endregion

		#region SocketChannelFactory

		/// <summary>
		/// SocketChannelFactory probe ids
		/// </summary>		
		internal const String SocketChannelFactory_MakeSocket_1 = "XMS_COMMS_8";		
		/// <summary>
		/// Several numbered ids for one method tell apart distinct failure points inside it.
		/// </summary>
		internal const String SocketChannelFactory_MakeSocket_2 = "XMS_COMMS_9";
		internal const String SocketChannelFactory_MakeSocket_3 = "XMS_COMMS_10";

		#endregion

		#region SecureSocketChannelFactory

		/// <summary>
		/// SecureSocketChannelFactory probe ids
		/// </summary>		
		internal const String SecureSocketChannelFactory_MakeSecureSocket_1 = "XMS_COMMS_11";
		internal const String SecureSocketChannelFactory_MakeSecureSocket_2 = "XMS_COMMS_12";
		internal const String SecureSocketChannelFactory_MakeSecureSocket_3 = "XMS_COMMS_13";

		#endregion
	}
}
