using System;
using System.Collections;
using IBM.WMQ;
using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// WmqPropertyHandler supplies client configuration properties read from the MQ client configuration.
	/// </summary>
	internal class WmqPropertyHandler: IBM.WMQ.Nmqi.NmqiPropertyHandler {
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqPropertyHandler), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");

		private static Hashtable xmsConfigParams = System.Collections.Hashtable.Synchronized(new Hashtable());
		private static MQClientCfg cfg = null;
		private static bool isInitialized = false;

		private static readonly object locker = new object();
	
		static WmqPropertyHandler(){
			if (tc.EntryEnabled) Tr.Entry(tc, "WmqPropertyHandler()");
			try {
				// Static constructors already run only once, so this lock and the isInitialized
				// flag only matter if the body is ever moved out of the static constructor.
				lock(locker) {
					if (!isInitialized) {
						cfg = new MQClientCfg();
						// The client configuration is located and parsed once, and every instance
						// reads values from this one cfg.
						cfg.FindAndParse();
						if (xmsConfigParams != null &&
							!isInitialized) {
							// Each key may be added only once, because Hashtable.Add throws on a
							// duplicate and that would fail the type initializer. Keys must match
							// exactly the names callers pass to GetProperty.
							xmsConfigParams.Add("KeepAlive", MQClientCfg.TCP_KEEPALIVE);
							xmsConfigParams.Add("Linger", MQClientCfg.TCP_LINGER);
							xmsConfigParams.Add("StrPort", MQClientCfg.TCP_STRPORT);
							xmsConfigParams.Add("EndPort", MQClientCfg.TCP_ENDPORT);
							xmsConfigParams.Add("ClntRcvBuffSize", MQClientCfg.TCP_CLNTRCVBUFFSIZE);
							xmsConfigParams.Add("ClntSndBuffSize", MQClientCfg.TCP_CLNTSNDBUFFSIZE);
							
							xmsConfigParams.Add("MaximumSize", MQClientCfg.MESSAGEBUFFER_MAXIMUMSIZE);
							xmsConfigParams.Add("UpdatePercentage", MQClientCfg.MESSAGEBUFFER_UPDATEPERCENTAGE);
							xmsConfigParams.Add("PurgeTime", MQClientCfg.MESSAGEBUFFER_PURGETIME);
							
							xmsConfigParams.Add("MQCLNTCF", MQClientCfg.ENV_MQCLNTCF);
							xmsConfigParams.Add("MQ_FILE_PATH", MQClientCfg.ENV_MQ_FILE_PATH);
							xmsConfigParams.Add("MQ_LCLADDR", MQClientCfg.ENV_MQ_LCLADDR);
							xmsConfigParams.Add("MQRCVBLKTO", MQClientCfg.ENV_MQRCVBLKTO);
							xmsConfigParams.Add("MQRCVBLKMIN", MQClientCfg.ENV_MQRCVBLKMIN);
							xmsConfigParams.Add("MQ_COMM", MQClientCfg.ENV_MQ_COMM);
							xmsConfigParams.Add("MQIPADDRV", MQClientCfg.ENV_MQIPADDRV);
							xmsConfigParams.Add("MQ_READA", MQClientCfg.ENV_MQ_READA);
                            xmsConfigParams.Add("MQCCSID", MQClientCfg.ENV_MQCCSID);


                            xmsConfigParams.Add("MQSERVER", MQClientCfg.ENV_MQSERVER);
							xmsConfigParams.Add("MQCHLLIB", MQClientCfg.ENV_MQCHLLIB);
                            xmsConfigParams.Add("MQCHLTAB", MQClientCfg.ENV_MQCHLTAB);

							xmsConfigParams.Add("ExitsDefaultPath", MQClientCfg.CLIENTEXITPATH_EXITSDEFAULTPATH);
							xmsConfigParams.Add("ExitsDefaultPath64", MQClientCfg.CLIENTEXITPATH_EXITSDEFAULTPATH64);

							xmsConfigParams.Add("Put1DefaultAlwaysSync", MQClientCfg.ENV_MQPUT1DEFSYNC);

							xmsConfigParams.Add("XMSC_WMQ_OVERRIDEPROVIDERVERSION", MQClientCfg.XMS_ENV_PROVIDER_VERSION);
						}
						// The flag is set even when xmsConfigParams is null, so the table is never
						// filled on a later pass.
						isInitialized = true;
					}
				}
			}
			finally {
				if (tc.EntryEnabled) Tr.Exit(tc, "WmqPropertyHandler()");
			}
		}
	
		/// <summary> The public constructor for the WMQPropertyHandler. The MQ configuration
		/// information is loaded once by the static initializer.
		/// 
		/// </summary>
		public WmqPropertyHandler() {
			if (tc.EntryEnabled) Tr.Entry(tc, "WmqPropertyHandler()");

			if (tc.EntryEnabled) Tr.Exit(tc, "WmqPropertyHandler()");
		}


		
		/// <summary> Fetch the value of a configuration property. If this property is not
		/// found in the pre-defined list of XMS properties, then null is returned.
		/// 
		/// </summary>
		/// <param name="name">the name of the XMS property to fetch the value of
		/// </param>
		/// <returns> the value of property that was fetched.
		/// </returns>
		public String GetProperty(String name) 
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GetProperty(String)");

			try {
				// The lookup is case-sensitive, and an unknown name gives null.
				object prop = xmsConfigParams[name];
				String returnvalue = null;
				if (prop != null) {
					//Check to see what type of the config property this is... so that it can do the correct fetching.
					if (prop is MQClientCfg.StringCfgProperty) {
						returnvalue = cfg.GetStringValue((MQClientCfg.StringCfgProperty)prop);
					}
					else if (prop is MQClientCfg.IntCfgProperty) {
						returnvalue = Convert.ToString(cfg.GetIntValue((MQClientCfg.IntCfgProperty)prop));
					}
					else if (prop is MQClientCfg.BoolCfgProperty) {
						returnvalue = Convert.ToString(cfg.GetBoolValue((MQClientCfg.BoolCfgProperty)prop));
					}
				}
				return returnvalue;
			}
			finally {
				if (tc.EntryEnabled) Tr.Exit(tc, "GetProperty(String)");
			}
		}
		
		
		/// <summary> Fetch the value of a string configuration property.
		/// 
		/// </summary>
		/// <param name="name">the name of the XMS property to fetch the value of
		/// </param>
		/// <returns> the string value of the property that was fetched.
		/// </returns>
		public String GetStringProperty(String name) 
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GetStringProperty(String)");

			String value = null;
			try {
				value = this.GetProperty(name);
				if (tc.DebugEnabled)Tr.Debug(tc, "GetStringProperty(String), value = " + value);
			}
			finally {
				if (tc.EntryEnabled) Tr.Exit(tc, "GetStringProperty(String)");
			}
			return value;
		}
		
		
		/// <summary> Fetch the value of a boolean configuration property.
		/// 
		/// </summary>
		/// <param name="name">the name of the XMS property to fetch the value of.
		/// </param>
		/// <returns> the boolean value of the property that was fetched.
		/// </returns>
		public bool GetBooleanProperty(String name) 
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GetBooleanProperty(String)");

			bool value = false;
			try {
				String temp = this.GetProperty(name);
				// Convert.ToBoolean returns false for null, so a missing or unknown property reads
				// as false. A string other than "True" or "False" throws FormatException.
				value = Convert.ToBoolean(temp);
				if (tc.DebugEnabled)Tr.Debug(tc, "GetBooleanProperty(String),value = " + value);
			}
			finally {
				if (tc.EntryEnabled) Tr.Exit(tc, "GetBooleanProperty(String)");
			}
			return value;
		}
	}
}
