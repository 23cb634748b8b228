using System;
using System.IO;

using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.JMF.Impl;
using IBM.XMS.Formats.JMF.Tools;

namespace IBM.XMS.Formats.MFP.Schema
{
	/// <summary>
	/// Summary description for WmqiEnvelopSchema.
	/// </summary>
	internal sealed class WmqiEnvelopSchema : JSchema
	{
		//--------------------------------------------------
		// Constructors
		//--------------------------------------------------

    #region com.ibm.disthub.impl.formats.Envelop
    private const string schemaStr_ =
      "com.ibm.disthub.impl.formats.Envelop: {" +
      "  com.ibm.disthub2.impl.formats.Envelop [" +
      "    mdt: ByteArray(h)" +
      "    qopQuery: boolean(h)" +
      "    extendh: {" +
      "      extendh []" +
      "    }(h)" +
      "    priority: byte(a)" +
      "    nonStop: boolean(a)" +
      "    topic: String(a)" +
      "    extend0: {" +
      "      extend0 []" +
      "      rel1_1 [" +
      "        topicFormat: {" +
      "          prefixed []" +
      "          unprefixed []" +
      "        }" +
      "        extend1: {" +
      "          absent []" +
      "          rel1_2 [" +
      "            pubendID: long(a)" +
      "            timestamp: long(a)" +
      "            force: boolean(a)" +
      "            curiousOnly: boolean(a)" +
      "            curiousD: boolean(a)" +
      "            persistent: boolean" +
      "          ]" +
      "        }" +
      "      ]" +
      "    }" +
      "    payload: {" +
      "      unknown []" +
      "      normal [" +
      "        mid: long" +
      "        reply: {" +
      "          absent []" +
      "          present [" +
      "            reply: String" +
      "          ]" +
      "        }" +
      "        oldTrack: {" +
      "          absent []" +
      "          present [" +
      "            oldTrack: int" +
      "          ]" +
      "        }" +
      "        body: {" +
      "          unknown []" +
      "          simplectl []" +
      "          oldSubscribeReq [" +
      "            subject: String" +
      "            query: String" +
      "          ]" +
      "          id [" +
      "            value: int" +
      "          ]" +
      "          jms [" +
      "            JMSCorrelationID: {" +
      "              absent []" +
      "              present [" +
      "                JMSCorrelationID: String" +
      "              ]" +
      "            }" +
      "            JMSTimestamp: {" +
      "              absent []" +
      "              present [" +
      "                JMSTimestamp: long" +
      "              ]" +
      "            }" +
      "            JMSType: {" +
      "              absent []" +
      "              present [" +
      "                JMSType: String" +
      "              ]" +
      "            }" +
      "            JMSDeliveryMode: boolean" +
      "            JMSExpiration: long" +
      "            JMSRedelivered: boolean" +
      "            properties: {" +
      "              absent []" +
      "                stdProperties [" +
      "                  name: String" +
      "                  value: {" +
      "                    unknown []" +
      "                    booleanType [" +
      "                      value: boolean" +
      "                    ]" +
      "                    byteType [" +
      "                      value: byte" +
      "                    ]" +
      "                    shortType [" +
      "                      value: short" +
      "                    ]" +
      "                    intType [" +
      "                      value: int" +
      "                    ]" +
      "                    longType [" +
      "                      value: long" +
      "                    ]" +
      "                    floatType [" +
      "                      value: float" +
      "                    ]" +
      "                    doubleType [" +
      "                      value: double" +
      "                    ]" +
      "                    stringType [" +
      "                      value: String" +
      "                    ]" +
      "                  }" +
      "                ]" +
      "              *" +
      "              schematizedProperties [" +
      "                value: Dynamic" +
      "              ]" +
      "            }" +
      "            JMSbody: {" +
      "              unknown []" +
      "              Message []" +
      "              ObjectMessage [" +
      "                value: Object" +
      "              ]" +
      "              BytesMessage [" +
      "                value: ByteArray" +
      "              ]" +
      "              TextMessage [" +
      "                value: String" +
      "              ]" +
      "                StreamMessage [" +
      "                  value: {" +
      "                    unknown []" +
      "                    booleanType [" +
      "                      value: boolean" +
      "                    ]" +
      "                    byteType [" +
      "                      value: byte" +
      "                    ]" +
      "                    shortType [" +
      "                      value: short" +
      "                    ]" +
      "                    charType [" +
      "                      value: char" +
      "                    ]" +
      "                    intType [" +
      "                      value: int" +
      "                    ]" +
      "                    longType [" +
      "                      value: long" +
      "                    ]" +
      "                    floatType [" +
      "                      value: float" +
      "                    ]" +
      "                    doubleType [" +
      "                      value: double" +
      "                    ]" +
      "                    stringType [" +
      "                      value: String" +
      "                    ]" +
      "                    bytesType [" +
      "                      value: ByteArray" +
      "                    ]" +
      "                  }" +
      "                ]" +
      "              *" +
      "                MapMessage [" +
      "                  name: String" +
      "                  value: {" +
      "                    unknown []" +
      "                    booleanType [" +
      "                      value: boolean" +
      "                    ]" +
      "                    byteType [" +
      "                      value: byte" +
      "                    ]" +
      "                    shortType [" +
      "                      value: short" +
      "                    ]" +
      "                    charType [" +
      "                      value: char" +
      "                    ]" +
      "                    intType [" +
      "                      value: int" +
      "                    ]" +
      "                    longType [" +
      "                      value: long" +
      "                    ]" +
      "                    floatType [" +
      "                      value: float" +
      "                    ]" +
      "                    doubleType [" +
      "                      value: double" +
      "                    ]" +
      "                    stringType [" +
      "                      value: String" +
      "                    ]" +
      "                    bytesType [" +
      "                      value: ByteArray" +
      "                    ]" +
      "                  }" +
      "                ]" +
      "              *" +
      "              SchematizedJMSMessage [" +
      "                value: Dynamic" +
      "              ]" +
      "            }" +
      "          ]" +
      "          SchematizedNormalMessage [" +
      "            value: Dynamic" +
      "          ]" +
      "        }" +
      "        tid: {" +
      "          absent []" +
      "          present [" +
      "            tid: int" +
      "          ]" +
      "        }" +
      "      ]" +
      "      pingReq []" +
      "      pingReply []" +
      "      error [" +
      "        id: long" +
      "        code: int" +
      "      ]" +
      "      connGrant [" +
      "        server: int" +
      "        connection: int" +
      "        client: int" +
      "        cpId: {" +
      "          absent []" +
      "          present [" +
      "            clientId: String" +
      "            publisherId: String" +
      "          ]" +
      "        }" +
      "      ]" +
      "      connFail [" +
      "        code: int" +
      "        version: int" +
      "      ]" +
      "      featureExchange [" +
      "        query: boolean" +
      "        feature: {" +
      "            featureTable [" +
      "              featureName: String" +
      "              paramName: String" +
      "              paramValue: String" +
      "            ]" +
      "          *" +
      "        }" +
      "      ]" +
      "      qopUpdate [" +
      "        qopCode: byte" +
      "        subject: String" +
      "      ]" +
      "      notUnderstood [" +
      "        value: int" +
      "      ]" +
      "      singleHopCtl [" +
      "        track: {" +
      "          absent []" +
      "          present [" +
      "            track: int" +
      "          ]" +
      "        }" +
      "        body: {" +
      "          unknown []" +
      "          subscribeReq [" +
      "            subject: String" +
      "            query: String" +
      "            gdflags: {" +
      "              absent []" +
      "              present [" +
      "                mode: int" +
      "                dsName: String" +
      "              ]" +
      "            }" +
      "            multicastflags: {" +
      "              absent []" +
      "              present [" +
      "                enable: boolean" +
      "                reliable: boolean" +
      "              ]" +
      "            }" +
      "          ]" +
      "          subscribeReply [" +
      "            id: int" +
      "            gdsFlags: {" +
      "              absent []" +
      "              present [" +
      "                reconnId: String" +
      "                tmins: {" +
      "                    srTminsTable [" +
      "                      pubend: long" +
      "                      tmin: long" +
      "                    ]" +
      "                  *" +
      "                }" +
      "                startTime: {" +
      "                    srStartTimeTable [" +
      "                      pubend: long" +
      "                      timestamp: long" +
      "                    ]" +
      "                  *" +
      "                }" +
      "              ]" +
      "            }" +
      "            multicastflags: {" +
      "              absent []" +
      "              present [" +
      "                enabled: boolean" +
      "                topics: {" +
      "                    topicsTable [" +
      "                      topic: String" +
      "                      partitionLabel: String" +
      "                      groupAddress: String" +
      "                      enabled: boolean" +
      "                      reliable: boolean" +
      "                      qop: byte" +
      "                      key: ByteArray" +
      "                      timeStamp: long" +
      "                    ]" +
      "                  *" +
      "                }" +
      "              ]" +
      "            }" +
      "          ]" +
      "          unsubscribeReq [" +
      "            id: int" +
      "            dsflags: {" +
      "              absent []" +
      "              present [" +
      "                mode: int" +
      "                name: String" +
      "              ]" +
      "            }" +
      "          ]" +
      "          unsubscribeReply [" +
      "            URStatus: {" +
      "              absent []" +
      "              present [" +
      "                URStatus: int" +
      "              ]" +
      "            }" +
      "          ]" +
      "          startDeliveryReq []" +
      "          startDeliveryReply []" +
      "          stopDeliveryReq []" +
      "          stopDeliveryReply []" +
      "          disconnectReq []" +
      "          disconnectReply []" +
      "          VMX []" +
      "          notUnderstood []" +
      "          publishReply [" +
      "            value: int" +
      "          ]" +
      "          topicQuery [" +
      "            topicKey: String" +
      "            value: {" +
      "                propertyKeys [" +
      "                  name: String" +
      "                ]" +
      "              *" +
      "            }" +
      "          ]" +
      "          topicQueryReply [" +
      "            topicKey: String" +
      "            value: {" +
      "                propertyValues [" +
      "                  name: String" +
      "                  value: String" +
      "                ]" +
      "              *" +
      "            }" +
      "          ]" +
      "          setClientIdReq [" +
      "            value: String" +
      "          ]" +
      "          setClientIdReply [" +
      "            value: int" +
      "          ]" +
      "          setPublisherIdReq [" +
      "            value: String" +
      "          ]" +
      "          setPublisherIdReply [" +
      "            value: int" +
      "          ]" +
      "          deactivateReq [" +
      "            value: String" +
      "          ]" +
      "          deactivateReply [" +
      "            value: int" +
      "          ]" +
      "          reactivateReq [" +
      "            reconnId: String" +
      "            topic: String" +
      "            query: String" +
      "            startTime: {" +
      "                rrStartTimeTable [" +
      "                  pubend: long" +
      "                  timestamp: long" +
      "                ]" +
      "              *" +
      "            }" +
      "          ]" +
      "          reactivateReply [" +
      "            reconnId: String" +
      "            id: int" +
      "            tmins: {" +
      "                rrTminsTable [" +
      "                  pubend: long" +
      "                  timestamp: long" +
      "                ]" +
      "              *" +
      "            }" +
      "          ]" +
      "          querySubscriptionsReq [" +
      "            topic: String" +
      "            query: String" +
      "          ]" +
      "            querySubscriptionsReply [" +
      "              topic: String" +
      "              query: String" +
      "              reconnId: String" +
      "            ]" +
      "          *" +
      "          releaseReq [" +
      "            reconnId: String" +
      "            replyExpected: boolean" +
      "            releaseTime: {" +
      "                rrReleaseTimeTable [" +
      "                  pubend: long" +
      "                  timestamp: long" +
      "                ]" +
      "              *" +
      "            }" +
      "          ]" +
      "          releaseReply [" +
      "            value: int" +
      "          ]" +
      "          endOfCatchup [" +
      "            id: int" +
      "            pubends: {" +
      "                pubendsTable [" +
      "                  pubendID: long" +
      "                ]" +
      "              *" +
      "            }" +
      "          ]" +
      "          gap [" +
      "            id: int" +
      "            pubend: long" +
      "            beginTS: long" +
      "            endTS: long" +
      "          ]" +
      "          silence [" +
      "            id: int" +
      "            pubend: long" +
      "            beginTS: long" +
      "            endTS: long" +
      "          ]" +
      "          freeWindowAdvertisement [" +
      "            start: long" +
      "            numAvail: long" +
      "          ]" +
      "          multicastControlReq [" +
      "            message: ByteArray" +
      "          ]" +
      "          multicastControlReply [" +
      "            message: ByteArray" +
      "          ]" +
      "          multicastTopicsUpdate [" +
      "            topics: {" +
      "                topicsUpdateTable [" +
      "                  topic: String" +
      "                  partitionLabel: String" +
      "                  groupAddress: String" +
      "                  enabled: boolean" +
      "                  reliable: boolean" +
      "                  qop: byte" +
      "                  key: ByteArray" +
      "                  timeStamp: long" +
      "                ]" +
      "              *" +
      "            }" +
      "          ]" +
      "          multicastTopicsUpdateReq [" +
      "            topic: String" +
      "          ]" +
      "        }" +
      "      ]" +
      "      multi [" +
      "        state: Dynamic" +
      "      ]" +
      "      preValue [" +
      "        lPrefix: long" +
      "        finalPrefix: long" +
      "        startstamp: long" +
      "        endstamp: long" +
      "        srcCellFrom: String" +
      "        srcCellTo: String" +
      "      ]" +
      "      ack [" +
      "        ackPrefix: long" +
      "        srcCellFrom: String" +
      "        srcCellTo: String" +
      "        dstCellFrom: String" +
      "        dstCellTo: String" +
      "      ]" +
      "      releaseReply [" +
      "        releasePrefix: long" +
      "        srcCellFrom: String" +
      "        srcCellTo: String" +
      "        dstCellFrom: String" +
      "        dstCellTo: String" +
      "      ]" +
      "      nack [" +
      "        startstamp: long" +
      "        endstamp: long" +
      "        force: boolean" +
      "        isCs: boolean" +
      "        curiousD: boolean" +
      "        srcCellFrom: String" +
      "        srcCellTo: String" +
      "        dstCellFrom: String" +
      "        dstCellTo: String" +
      "      ]" +
      "      silence [" +
      "        lPrefix: long" +
      "        finalPrefix: long" +
      "        startstamp: long" +
      "        endstamp: long" +
      "        force: boolean" +
      "        srcCellFrom: String" +
      "        srcCellTo: String" +
      "      ]" +
      "      ackExpected [" +
      "        stamp: long" +
      "        srcCellFrom: String" +
      "        srcCellTo: String" +
      "      ]" +
      "      releaseExpected [" +
      "        stamp: long" +
      "        srcCellFrom: String" +
      "        srcCellTo: String" +
      "      ]" +
      "    }" +
      "  ]" +
      "}";
    #endregion

	  //------------------------------------------------------------------------
    // Creates an instance using the default schema definition.
    //------------------------------------------------------------------------
    public WmqiEnvelopSchema()
      : base((JSType)DMFParser.Parse(new StringReader(schemaStr_)), true) {}
  }
}
