using System;
using System.IO;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;

namespace IBM.XMS.Formats.MFP.Schema
{
    /// <summary>
    /// The second header part of a SIB message (part 8 of JsHdr): routing paths, quality of
    /// service, report options, guaranteed delivery data, exception details and the JMS header
    /// fields.
    /// </summary>
    /// <remarks>
    /// The accessors the header classes use (JsHdrsImpl, JsApiHdrsImpl, JsApiMessageImpl,
    /// JsJmsMessageImpl, MfpConstants.MESG2_*) follow from the order below, fields first:
    /// 0-3 forward routing path (names, ME UUIDs, bus names, local-only flags), 4-7 reverse routing
    /// path, 8 priority, 9 reliability, 10 time to live, 11 timestamp, 12 message wait time,
    /// 13 redelivered count, 14 bus, 15 ProducerType, 16 flags, 17-18 JMSXAppID (as an index into
    /// MfpConstants.JMSXAPPIDS, or as a string), 19-21 routing destination, 22-23 ARM and RM
    /// correlators, 24-26 report expiry, COD and COA, 27-34 guaranteed delivery, 35-39 guaranteed
    /// value, 40-41 remote browse, 42-45 remote get, 46-49 exception, 50-54 JMS delivery mode,
    /// expiration, destination, reply-to and type, 55 transport version.
    /// Then the choices, 0 always meaning "not set": 56 JMSXAppID (1 index, 2 string), 57 routing
    /// destination, 58 correlators, 59 report expiry, 60 COD, 61 COA, 62 guaranteed delivery,
    /// 63 cross-bus guaranteed delivery, 64 guaranteed value, 65 remote browse, 66 remote get,
    /// 67 exception, 68 its problem destination, 69-73 the JMS header fields, 74 transport version.
    /// </remarks>
    sealed class JsHdr2Access
    {
        public static JsHdr2Schema schema = new JsHdr2Schema();
    }

    sealed class JsHdr2Schema : JSchema
    {
        public JsHdr2Schema()

            : base((JSType)JSParser.Parse(new StringReader(schemaStr_)), false)
        {
        }

        private const String schemaStr_ =
          "com.ibm.ws.sib.mfp.schema.JsHdr2: [" +
          "  forwardRoutingPathNames: *( string )*," +
          "  forwardRoutingPathMEs: *( hexBinary )*," +
          "  forwardRoutingPathBusNames: *( string )*," +
          "  forwardRoutingPathLocalOnly: hexBinary," +
          "  reverseRoutingPathNames: *( string )*," +
          "  reverseRoutingPathMEs: *( hexBinary )*," +
          "  reverseRoutingPathBusNames: *( string )*," +
          "  reverseRoutingPathLocalOnly: hexBinary," +
          "  priority: int," +
          "  reliability: byte," +
          "  timeToLive: long," +
          "  timestamp: long," +
          "  messageWaitTime: long," +
          "  redeliveredCount: int," +
          "  bus: string," +
          "  producerType: byte," +
          "  flags: byte," +
          "  jmsxAppId: {" +
          "    empty: []" +
          " |" +
          "    compact: [ value: byte ]" +
          " |" +
          "    stringValue: [ value: string ]" +
          "  }," +
          "  routingDestination: {" +
          "    empty: []" +
          " |" +
          "    value: [ name: string, meId: hexBinary, busName: string ]" +
          "  }," +
          "  correlators: {" +
          "    empty: []" +
          " |" +
          "    value: [ arm: string, rm: string ]" +
          "  }," +
          "  reportExpiry: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: byte ]" +
          "  }," +
          "  reportCOD: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: byte ]" +
          "  }," +
          "  reportCOA: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: byte ]" +
          "  }," +
          "  guaranteed: {" +
          "    empty: []" +
          " |" +
          "    set: [" +
          "      sourceMEUUID: hexBinary," +
          "      targetMEUUID: hexBinary," +
          "      targetDestDefUUID: hexBinary," +
          "      streamUUID: hexBinary," +
          "      protocolType: byte," +
          "      protocolVersion: byte" +
          "    ]" +
          "  }," +
          "  guaranteedCrossBus: {" +
          "    empty: []" +
          " |" +
          "    set: [ linkName: string, sourceBusUUID: hexBinary ]" +
          "  }," +
          "  guaranteedValue: {" +
          "    empty: []" +
          " |" +
          "    set: [" +
          "      startTick: long," +
          "      endTick: long," +
          "      valueTick: long," +
          "      completedPrefix: long," +
          "      requestedOnly: boolean" +
          "    ]" +
          "  }," +
          "  guaranteedRemoteBrowse: {" +
          "    empty: []" +
          " |" +
          "    set: [ browseId: long, seqNum: long ]" +
          "  }," +
          "  guaranteedRemoteGet: {" +
          "    empty: []" +
          " |" +
          "    set: [ waitTime: long, prevTick: long, startTick: long, valueTick: long ]" +
          "  }," +
          "  exception: {" +
          "    empty: []" +
          " |" +
          "    detail: [" +
          "      reason: int," +
          "      timestamp: long," +
          "      inserts: *( string )*," +
          "      problemDestination: {" +
          "        empty: []" +
          "     |" +
          "        value: [ name: string ]" +
          "      }" +
          "    ]" +
          "  }," +
          "  jmsDeliveryMode: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: byte ]" +
          "  }," +
          "  jmsExpiration: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: long ]" +
          "  }," +
          "  jmsDestination: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: hexBinary ]" +
          "  }," +
          "  jmsReplyTo: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: hexBinary ]" +
          "  }," +
          "  jmsType: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: string ]" +
          "  }," +
          "  transportVersion: {" +
          "    empty: []" +
          " |" +
          "    value: [ value: anySimpleType ]" +
          "  }" +
          "]";
    }
}
