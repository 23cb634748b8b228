using System;
using System.Collections;
using System.Net.Sockets;
using System.Reflection;

using IBM.XMS.Util;

namespace IBM.XMS.Comms
{
	/// <summary> This class creates a TcpSocket object. </summary>
	public class SocketFactory
	{
		/// <summary>
		/// The secure socket type is cached after the first lookup and shared by all later calls
		/// without locking.
		/// </summary>
		private static Type secureSocketType = null;

		///<summary>  Creates a new ISocket. </summary> 
		/// 
		///<param name="addressFamily"> One of the AddressFamily vales. </param> 
		/// 
		///<param name="socketType"> Type of the socket (one of the SocketType values). </param> 
		/// 
		///<param name="protocolType"> Socket protocol to use (one of the ProtocolType values). </param> 
		public static ISocket CreateSocket( AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
		{
			return new TcpSocket( addressFamily, socketType, protocolType );
		}

		/// <summary>
		/// Created new secure (SSL) socket.
		/// </summary> 
		/// 
		/// <param name="addressFamily">
		/// <c>AddressFamily</c> for this socket.
		/// </param>
		/// 
		/// <param name="socketType">
		/// <c>SocketType</c> for this socket.
		/// </param> 
		/// 
		/// <param name="protocolType">
		/// <c>ProtocolType</c> to use on this socket.
		/// </param>
		/// 
		/// <param name="xmsCommsProps">
		/// <c>Hashtable</c> of the SSL connection propertities.
		/// </param>
		/// 
		/// <returns>
		/// An <c>ISocket</c> over which communications can be performed.
		/// </returns>
		/// 
		/// <exception cref="System.Exception">
		/// Thrown if unable to create the <c>SecureSocket</c>.
		/// </exception>
		public static ISocket CreateSecureSocket( AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, Hashtable xmsCommsProps)
		{
			Socket rawSslSocket = null;
			if (secureSocketType == null)
			{
				// The secure socket type is loaded by name at runtime, so this assembly has no
				// compile-time reference to the SSL assembly.
				secureSocketType = XMSClasses.GetType( "IBM.XMS.Comms.SSL", "IBM.XMS.Comms.SSL.SecureSocket" );
			}
			Type[] tParams = new Type[] {
				typeof(System.Net.Sockets.AddressFamily),
				typeof(System.Net.Sockets.SocketType),
				typeof(System.Net.Sockets.ProtocolType),
				typeof(System.Collections.Hashtable) };

			try
			{
			ConstructorInfo ssc = secureSocketType.GetConstructor( tParams );
			rawSslSocket = (Socket)ssc.Invoke(new object[]
				{ addressFamily, socketType, protocolType, xmsCommsProps } );
			}
			catch (System.Reflection.TargetInvocationException tie)
			{
				// A failure inside the secure socket constructor is reported as a
				// COMMS_ERROR_SICO4002 error with the real cause as its inner exception.
				// Reflection errors without an inner exception are rethrown.
				if (tie.InnerException != null)
					throw ExceptionHelper.Create( typeof(System.Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, null, tie.InnerException, null);
				throw tie;
			}
			return new SocketWrapper(rawSslSocket, secureSocketType);
		}
				
		private static readonly TraceComponent tc = Tr.Register(typeof(SocketFactory), "XmsComms", "IBM.XMS.NLS.CWSICMessages");
	}
}
