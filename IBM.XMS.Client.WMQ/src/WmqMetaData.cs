using System;
using System.Collections;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// WMQ's ProviderMetaData
	/// </summary>
	public class WmqMetaData: ProviderMetaData {
		static readonly TraceComponent tc = Tr.Register(typeof(WmqMetaData), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");

		private const int REF_MAJOR_VERSION = 1;
		private const int REF_MINOR_VERSION = 0;

		/// <summary>
		/// List of JMSX propertyNames supported
		/// </summary>
		static ArrayList XMSPropertyNames = System.Collections.ArrayList.Synchronized(new ArrayList(10));
		static string providerTitle = null;
		private int providerMajorVersion;
		private int providerMinorVersion;
		private string providerVersion;

		// Static initializer
		static WmqMetaData() {
			if (tc.EntryEnabled) Tr.Entry(tc, "WmqMetaData_ctor(static)");

			// The list is filled once per AppDomain in the static constructor. Callers get
			// enumerators over this one shared list, so adding entries later would invalidate
			// enumerators that are still in use.
			XMSPropertyNames.Add("JMSXUserID");
			XMSPropertyNames.Add("JMSXAppID");
			XMSPropertyNames.Add("JMSXDeliveryCount");
			XMSPropertyNames.Add("JMSXGroupID");
			XMSPropertyNames.Add("JMSXGroupSeq");
			
			// The title is resolved once and shared by every instance. ProviderName returns
			// whatever this call gave.
			providerTitle = XMSClasses.GetProviderTitle("IBM.XMS.WMQ");
			
			if (tc.EntryEnabled) Tr.Exit(tc, "static()");
		}

		/// <summary>
		/// Need a provideVersion so that we can determine the major and minor provider versions
		/// </summary>
		/// <param name="providerVersion"></param>
		public WmqMetaData(string providerVersion) {
			if (tc.EntryEnabled) Tr.Entry(tc, "WmqMetaData_ctor()");
			this.providerVersion = providerVersion;
			// Split on '.' means "7.5.0" gives major 7 and minor 5, while "7.5" gives major 7 and
			// leaves minor at 0, because the minor part is parsed only when there are at least
			// three pieces.
			String[] version = providerVersion.Split('.');

			try {
				// There's a possibility that the version string is in some weird format.
				// Let's guard against that!
				if (version.Length > 1) {
					providerMajorVersion = int.Parse(version[0]);
					if (version.Length > 2) {
						providerMinorVersion = int.Parse(version[1]);
					}
				}
				else {
                    // A string with no dot is parsed whole as the major version, so "8" gives
                    // major 8 and minor 0.
                    providerMajorVersion = int.Parse(providerVersion);
				}
			}
			catch (System.FormatException fe) {
				if (tc.DebugEnabled) Tr.Exception(tc, fe);

				// We'll let these defaults go through if the versions are in a bad format.
				// And not throw an exception -- Since the Version string is NOT supposed to be used at runtime.
			}


			if (tc.EntryEnabled) Tr.Exit(tc, "WmqMetaData_ctor()");
		}


		/// <summary>
		/// Get the connectionTypeName of WMQMQPCF connections
		/// </summary>
		public virtual String ConnectionTypeName {
			get {
				if (tc.DebugEnabled) Tr.Debug(tc, "ConnectionTypeName.get()", new object[1] {"XMSC_PROVIDER_NAME"});
				// The literal property key is returned, not a value looked up from that key.
				return "XMSC_PROVIDER_NAME";
			}
		}

		/// <summary>
		/// Get an enumerator over the supported JMSX property names
		/// </summary>
		public virtual IEnumerator JMSXPropertyNames {
			get {
				IEnumerator enumer = XMSPropertyNames.GetEnumerator();
				if (tc.DebugEnabled) Tr.Debug(tc, "JMSXPropertyNames().get()", new object[1]{enumer});
				return enumer;
			}
		}

		/// <summary>
		/// Get the ProviderMajorVersion of WMQMQPCF
		/// </summary>
		public virtual int ProviderMajorVersion {
			get {
				// The trace records REF_MAJOR_VERSION, but the getter returns the parsed
				// providerMajorVersion, so the two can differ.
				if (tc.DebugEnabled) Tr.Debug(tc, "ProviderMajorVersion.get()", new object[1]{REF_MAJOR_VERSION});
				return providerMajorVersion;
			}
		}

		/// <summary>
		/// Get the ProviderMinorVersion of WMQMQPCF
		/// </summary>
		public virtual int ProviderMinorVersion {
			get {
				// The trace records REF_MINOR_VERSION, but the getter returns the parsed
				// providerMinorVersion.
				if (tc.DebugEnabled) Tr.Debug(tc, "ProviderMinorVersion.get()", new object[1]{REF_MINOR_VERSION});
				return providerMinorVersion;
			}
		}

		/// <summary>
		/// Get the providerName
		/// </summary>
		public virtual String ProviderName {
			get {
				if (tc.DebugEnabled) Tr.Debug(tc, "ProviderName.get()", new object[1]{providerTitle});
				return providerTitle;
			}
		}

		/// <summary>
		/// Get the providerVersion
		/// </summary>
		public virtual String ProviderVersion {
			get {
				if (tc.DebugEnabled) Tr.Debug(tc, "ProviderName.get()", new object[1] {providerVersion});
				return providerVersion;
			}
		}
	}
}
