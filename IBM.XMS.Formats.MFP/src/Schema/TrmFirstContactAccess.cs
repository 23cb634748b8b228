using System;
using System.IO;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;

namespace IBM.XMS.Formats.MFP.Schema
{
    /// <summary>
    /// The first contact messages a client exchanges with a bootstrap server or a messaging engine
    /// before it is attached (TrmFirstContactMessageImpl and its subclasses).
    /// </summary>
    /// <remarks>
    /// Field 0 is the TrmFirstContactMessageType. The body choice, accessor 83, holds one case per
    /// kind: 1-11 client bootstrap request, 12-17 client bootstrap reply (12 return code, 13 failure
    /// reason, 14 end point data, 15 bus name, 16 subnet name, 17 messaging engine name), 18-23
    /// client attach request, 24-28 client attach request 2, 29-30 client attach reply. The last
    /// case holds the first contact messages that only flow between messaging engines: a client
    /// never builds them, so its slots 31-82 stand only to keep the body choice at 83.
    /// </remarks>
    sealed class TrmFirstContactAccess
    {
        public static TrmFirstContactSchema schema = new TrmFirstContactSchema();
    }

    sealed class TrmFirstContactSchema : JSchema
    {
        public TrmFirstContactSchema()

            : base((JSType)JSParser.Parse(new StringReader(schemaStr_)), false)
        {
        }

        private const String schemaStr_ =
          "com.ibm.ws.sib.mfp.schema.TrmFirstContact: [" +
          "  messageType: int," +
          "  body: {" +
          "    clientBootstrapRequest: [" +
          "      busName: string," +
          "      credentialType: string," +
          "      userid: string," +
          "      password: string," +
          "      targetGroupName: string," +
          "      targetGroupType: string," +
          "      targetSignificance: string," +
          "      connectionProximity: string," +
          "      targetTransportChain: string," +
          "      bootstrapTransportChain: string," +
          "      connectionMode: string" +
          "    ]" +
          " |" +
          "    clientBootstrapReply: [" +
          "      returnCode: int," +
          "      failureReason: *( string )*," +
          "      endPointData: hexBinary," +
          "      busName: string," +
          "      subnetName: string," +
          "      messagingEngineName: string" +
          "    ]" +
          " |" +
          "    clientAttachRequest: [" +
          "      busName: string," +
          "      credentialType: string," +
          "      userid: string," +
          "      password: string," +
          "      meName: string," +
          "      subnetName: string" +
          "    ]" +
          " |" +
          "    clientAttachRequest2: [" +
          "      requiredBusName: string," +
          "      credentialType: string," +
          "      userid: string," +
          "      password: string," +
          "      meUuid: hexBinary" +
          "    ]" +
          " |" +
          "    clientAttachReply: [" +
          "      returnCode: int," +
          "      failureReason: *( string )*" +
          "    ]" +
          " |" +
          "    messagingEngineContact: [" +
          "      slot31: hexBinary," +
          "      slot32: hexBinary," +
          "      slot33: hexBinary," +
          "      slot34: hexBinary," +
          "      slot35: hexBinary," +
          "      slot36: hexBinary," +
          "      slot37: hexBinary," +
          "      slot38: hexBinary," +
          "      slot39: hexBinary," +
          "      slot40: hexBinary," +
          "      slot41: hexBinary," +
          "      slot42: hexBinary," +
          "      slot43: hexBinary," +
          "      slot44: hexBinary," +
          "      slot45: hexBinary," +
          "      slot46: hexBinary," +
          "      slot47: hexBinary," +
          "      slot48: hexBinary," +
          "      slot49: hexBinary," +
          "      slot50: hexBinary," +
          "      slot51: hexBinary," +
          "      slot52: hexBinary," +
          "      slot53: hexBinary," +
          "      slot54: hexBinary," +
          "      slot55: hexBinary," +
          "      slot56: hexBinary," +
          "      slot57: hexBinary," +
          "      slot58: hexBinary," +
          "      slot59: hexBinary," +
          "      slot60: hexBinary," +
          "      slot61: hexBinary," +
          "      slot62: hexBinary," +
          "      slot63: hexBinary," +
          "      slot64: hexBinary," +
          "      slot65: hexBinary," +
          "      slot66: hexBinary," +
          "      slot67: hexBinary," +
          "      slot68: hexBinary," +
          "      slot69: hexBinary," +
          "      slot70: hexBinary," +
          "      slot71: hexBinary," +
          "      slot72: hexBinary," +
          "      slot73: hexBinary," +
          "      slot74: hexBinary," +
          "      slot75: hexBinary," +
          "      slot76: hexBinary," +
          "      slot77: hexBinary," +
          "      slot78: hexBinary," +
          "      slot79: hexBinary," +
          "      slot80: hexBinary," +
          "      slot81: hexBinary," +
          "      slot82: hexBinary" +
          "    ]" +
          "  }" +
          "]";
    }
}
