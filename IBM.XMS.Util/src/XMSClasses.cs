/*
 * Maps XMS assembly short names to full assembly display names (public key token, version and
 * culture), to integer connection types, to factory class names and to provider titles, all held
 * in static Hashtables filled once by the static constructor. Callers pass a short name to
 * GetType, which resolves the full name through GetAssemblyFullName, loads the assembly with
 * Assembly.Load, and returns either the type named by the caller or the factory class mapped for
 * that assembly. GetAssemblyName and GetConnectionType translate between connection-type numbers
 * and short names in both directions. GetVersionInfo instead reads the version of the already
 * loaded IBM.XMS assembly and packs it into a digit string.
 */
using System;
using System.Collections;
using System.Reflection;

namespace IBM.XMS.Util
{	
	public class XMSClasses
	{
		public const string SSL_ASSEMBLY						= "IBM.XMS.Comms.SSL";
		public const string COMMS_ASSEMBLY						= "IBM.XMS.Comms";
		public const string MFP_ASSEMBLY						= "IBM.XMS.Formats.MFP";
		public const string SIB_ASSEMBLY						= "IBM.XMS.SIB";
		public const string WMQI_ASSEMBLY						= "IBM.XMS.WMQI";
		public const string WPM_ASSEMBLY						= "IBM.XMS.Impl";
		public const string WMQ_FACTORY_ASSEMBLY				= "IBM.XMS.Client.WMQ";
		public const string ADMIN_OBJECTS_ASSEMBLY				= "IBM.XMS.Admin.Objects";
		public const string COMMON_CLIENT_ASSEMBLY				= "IBM.XMS.Client.Impl";
		public const string XMS_IMPL_ASSEMBLY					= "IBM.XMS.Impl";


		public const	string WMQ_V6_LIB						= "IBM.XMS.WMQ";
		public const string SECURE_SOCKET						= "IBM.XMS.Comms.SSL.SecureSocket";
		public const string MULTICAST_FACTORY					= "IBM.XMS.Comms.Multicast.RmmImpl.RMMFactory";
		public const string SI_DESTINATION_ADDRESS_FACTORY		= "IBM.XMS.Formats.MFP.JsDestinationAddressFactoryImpl";
		public const string WPM_CONNECTION_FACTORY				= "IBM.XMS.SIB.Trm.TrmSICoreConnectionFactory";
		public const string WMQI_CONNECTION_FACTORY				= "IBM.XMS.WMQI.WmqiConnectionFactory";
		public const string WPM_FACTORY_FACTORY					= "IBM.XMS.Impl.WpmFactoryFactoryImpl";
		public const string WMQI_FACTORY_FACTORY				= "IBM.XMS.Impl.WmqiFactoryFactoryImpl";
		public const string WMQ_FACTORY_FACTORY					= "IBM.XMS.Client.WMQ.WmqFactoryFactory";
		public const string WMQ_ADMIN_FACTORY_FACTORY			= "IBM.XMS.Client.Impl.WmqFactoryFactoryImpl";
		public const string XMS_WMQ_ADMIN_OBJECT_FACTORY		= "IBM.XMS.Admin.Objects.WmqXmsFactory";

		/// <summary>
		/// Suffix appended to each XMS short name in ConstructXMSGACAssemblyInformation, so
		/// "IBM.XMS.Comms" becomes that name followed by this token, version and culture, the full
		/// display name passed to Assembly.Load.
		/// </summary>
		public	const	string	assemblyPKeyVersionCultureInfo = ", PublicKeyToken=d2666ab12fca862b, Version=1.1.2.0, Culture=Neutral";
		// Fully qualified assembly names for IBM WebSphere MQ assemblies
		private const string IBM_WMQ_BASE_ASSEMBLY_FULLNAME = "amqmdnet, PublicKeyToken=dd3cb1c9aae9ec97, Version=1.0.0.3, Culture=Neutral";
		private	const	string	IBM_WMQ_SPI_ASSEMBLY_FULLNAME = "amqmdnsp, PublicKeyToken=4ec3909022c7abcc, Version=6.0.1.1, Culture=Neutral";
		private	const	string	IBM_WMQ_CMS_ASSEMBLY_FULLNAME = "amqmdxcs, PublicKeyToken=7a58d55a51981a15, Version=6.0.0.0, Culture=Neutral";

		/// <summary>
		/// Maps a short assembly name to the factory class that GetType(string) loads from it; only
		/// three assemblies have entries, so any other name gives a null type name.
		/// </summary>
		static private Hashtable assemblyToClassesMap = new Hashtable(5);
		static private Hashtable ProviderTitiles		= new Hashtable(2);
		/// <summary>
		/// Maps a short name to its full display name; keys are matched case-sensitively, unlike
		/// the comparison in GetConnectionType.
		/// </summary>
		static private Hashtable xmsAssemblyGACInfo		= new Hashtable(10);

		/// <summary>
		/// Maps a connection type number to a short assembly name; the keys are the ints 0 to 3
		/// with no gaps, which the index loop in GetConnectionType relies on.
		/// </summary>
		public static Hashtable XMSAssemblies;

		/// <summary>
		/// Static field initializers run before this body, so the three private tables already
		/// exist when it fills them.
		/// </summary>
		static XMSClasses()
		{
			XMSAssemblies = new Hashtable();
			XMSAssemblies.Add(0, "Dummy");
			XMSAssemblies.Add(1, WMQ_FACTORY_ASSEMBLY);
			XMSAssemblies.Add(2, WMQI_ASSEMBLY);
			XMSAssemblies.Add(3, XMS_IMPL_ASSEMBLY);
		
			assemblyToClassesMap.Add(XMS_IMPL_ASSEMBLY, WPM_FACTORY_FACTORY);
			assemblyToClassesMap.Add(WMQI_ASSEMBLY, WMQI_FACTORY_FACTORY);
			assemblyToClassesMap.Add(WMQ_FACTORY_ASSEMBLY, WMQ_FACTORY_FACTORY);	
			ProviderTitiles.Add(WMQ_FACTORY_ASSEMBLY, "IBM WebSphere MQ");
			
			ProviderTitiles.Add(WMQ_V6_LIB, "IBM WebSphere MQ");
			
			ConstructXMSGACAssemblyInformation();
		}

		/*
		 * Construct information to locate each XMS assembly.
		 * At each point we load a XMS feature assembly, it is found this way.
		 */
		private	static	void	ConstructXMSGACAssemblyInformation()
		{
			xmsAssemblyGACInfo.Add(SSL_ASSEMBLY, SSL_ASSEMBLY + assemblyPKeyVersionCultureInfo);
			xmsAssemblyGACInfo.Add(COMMS_ASSEMBLY, COMMS_ASSEMBLY + assemblyPKeyVersionCultureInfo);
			xmsAssemblyGACInfo.Add(MFP_ASSEMBLY, MFP_ASSEMBLY + assemblyPKeyVersionCultureInfo);
			xmsAssemblyGACInfo.Add(SIB_ASSEMBLY, SIB_ASSEMBLY + assemblyPKeyVersionCultureInfo);
			xmsAssemblyGACInfo.Add(WMQI_ASSEMBLY, WMQI_ASSEMBLY + assemblyPKeyVersionCultureInfo);
			// WPM_ASSEMBLY and XMS_IMPL_ASSEMBLY are the same string, so this one entry answers
			// lookups by either; adding both would throw because Hashtable.Add rejects a duplicate
			// key.
			xmsAssemblyGACInfo.Add(WPM_ASSEMBLY, WPM_ASSEMBLY + assemblyPKeyVersionCultureInfo);
			xmsAssemblyGACInfo.Add(WMQ_FACTORY_ASSEMBLY, WMQ_FACTORY_ASSEMBLY + assemblyPKeyVersionCultureInfo);
			xmsAssemblyGACInfo.Add(ADMIN_OBJECTS_ASSEMBLY, ADMIN_OBJECTS_ASSEMBLY + assemblyPKeyVersionCultureInfo);
			xmsAssemblyGACInfo.Add(COMMON_CLIENT_ASSEMBLY, COMMON_CLIENT_ASSEMBLY + assemblyPKeyVersionCultureInfo);

			
			xmsAssemblyGACInfo.Add(WMQ_V6_LIB, WMQ_V6_LIB + assemblyPKeyVersionCultureInfo);
			// The WebSphere MQ assemblies are keyed by bare name and carry their own token and
			// version rather than the shared suffix.
			xmsAssemblyGACInfo.Add("amqmdnet", IBM_WMQ_BASE_ASSEMBLY_FULLNAME);
			xmsAssemblyGACInfo.Add("amqmdnsp", IBM_WMQ_SPI_ASSEMBLY_FULLNAME);
			xmsAssemblyGACInfo.Add("amqmdxcs", IBM_WMQ_CMS_ASSEMBLY_FULLNAME);
		}

		public static Type GetType(string assemblyName, string typeName)
		{
			// An unknown short name resolves to an empty string, and that is what Assembly.Load
			// then receives.
			Assembly assm = Assembly.Load(XMSClasses.GetAssemblyFullName(assemblyName));
		
			if (assm == null)
			{
				throw new SystemException("Could not load assembly "+assemblyName);
			}

			return assm.GetType(typeName, true);
		}

		public static Type GetType(string assemblyName)
		{
			Assembly assm = Assembly.Load(XMSClasses.GetAssemblyFullName(assemblyName));
		
			if (assm == null)
			{
				throw new SystemException("Could not load assembly "+assemblyName);
			}

			// Example: "IBM.XMS.WMQI" loads the WMQI full name and then asks that assembly for
			// IBM.XMS.Impl.WmqiFactoryFactoryImpl; passing true makes a missing type throw instead
			// of returning null.
			return assm.GetType((string)assemblyToClassesMap[assemblyName], true);
		}

		public static string GetTypeName(string assemblyName)
		{
			return (string)assemblyToClassesMap[assemblyName];
		}

		/*
		 * Given a connection type, returns the corresponding assembly name
		 */
		public static string GetAssemblyName(int connectionType)
		{
			// Only the upper bound is checked, so a negative number reaches the lookup and yields
			// null, since a Hashtable returns null for an absent key.
			if(connectionType < XMSAssemblies.Count)
				return (string)XMSAssemblies[connectionType];
			else
				throw new SystemException("Could not find assembly for given ConnectionType");
		}

		/*
		 * Given an assembly name, returns the coresponding ConnectionType
		 */
		public static int GetConnectionType(string assemblyName)
		{	
			// Lowers both sides before comparing, so "ibm.xms.wmqi" returns 2; a name with no
			// match returns -1.
			for(int i = 0; i < XMSAssemblies.Count; i++)
				if(((string)XMSAssemblies[i]).ToLower().Equals(assemblyName.ToLower()))
					return i;

			return -1;
		}
			
		public	static	string	GetProviderTitle(string p)
		{
			return (string)ProviderTitiles[p];
		}
		
		public	static	string	GetAssemblyFullName(string assemblyName)
		{
			if (xmsAssemblyGACInfo.ContainsKey(assemblyName))
			{
				return (string)xmsAssemblyGACInfo[assemblyName];
			}
			else
			{
				return string.Empty;
			}		
		}

		/*
		 * Returns the version of the XMS assembly in a defined format
		 * (each part padded with leading zeroes to two digits).
		 * 
		 * For 1.1.2.0 -> "01010200"
		 */
		public static string GetVersionInfo()
		{
			// Version numbers are available from within the XMS assembly itself
			// (rather than from the client).
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			// Stays null unless an assembly named exactly IBM.XMS is already loaded in the current
			// application domain.
			string verS = null;
			foreach (Assembly assembly in assemblies)
			{
				if (assembly.GetName().Name == "IBM.XMS")
				{
					verS = assembly.GetName().Version.ToString();
					break;
				}
			}
			
			string [] verArr =  verS.Split('.');
			System.Text.StringBuilder strbldr = new System.Text.StringBuilder();

			if(verArr.Length > 0)
				strbldr.AppendFormat(verArr[0].PadLeft(2,'0'));
		
			if(verArr.Length > 1)
				strbldr.AppendFormat(verArr[1].PadLeft(2,'0'));
		
			if(verArr.Length > 2)
				strbldr.AppendFormat(verArr[2].PadLeft(2,'0'));
			
			if(verArr.Length > 3)
				strbldr.AppendFormat(verArr[3].PadLeft(2,'0'));

			return strbldr.ToString();
		}
	}
			
}
