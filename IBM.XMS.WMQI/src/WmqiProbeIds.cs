namespace IBM.XMS.WMQI
{
 /// <summary>
 /// Assign descriptive prbe ids for the wmqi function calls
 /// </summary>
 internal struct WmqiProbeIds
 {
    /// <summary>
    /// Assign the Probe ID for the
    /// WmqiConnectionFactory constructor.
    /// Class: WmqiConnectionFactory
    /// Method: WmqiConnectionFactory
    /// </summary>
    /// <remarks>
    /// To complete a function track of the WmqiConnectonFactory
    /// constructor trace for this probe point and the WmqiConnectionFactory
    /// method END probe Id = XMS_WMQI_1);/// </remarks>
    internal const string WmqiConnectionFactory_WmqiConnectionFactory_1 = "XMS_WMQI_1";

    /// <summary>
    /// Assign the Probe ID for the
    /// WmqiConnectionFactoryImpl createConnectionCommon method.
    /// Class: WmqiConnectionFactory
    /// Method: createConnectionCommon
    /// </summary>
    /// <remarks>
    /// To complete a function track of this method see the trace for this
    /// method and the createConnectionCommon probe id number -
    /// XMS_WMQI_2)
    /// /// </remarks>
    internal const string WmqiConnectionFactoryImpl_CreateConnection_1 = "XMS_WMQI_2";

    /// <summary>
    /// Assign the Probe ID for the
    /// ClientConnectionImpl Connect method.
    /// Class: ClientConnectionImpl
    /// Method: Connect
    /// </summary>
    /// <remarks>
    /// To complete a function track of this method see the trace for this
    /// method and the ClientConnectionImpl_Connect_1
    /// probe id number - XMS_WMQI_3)
    /// /// </remarks>
    internal const string ClientConnectionImpl_Connect_1 = "XMS_WMQI_3";

    /// <summary>
    /// Assign the Probe ID for the
    /// ConnectionMulticastSupport OnMessage Callback method.
    /// Class: ConnectionMulticastSupport
    /// Method: OnMessage
    /// </summary>
    /// <remarks>
    /// To complete a function track of this method see the trace for this
    /// method and the probe id number
    /// /// </remarks>
    internal const string ConnectionMulticastSupport_OnMessage_1 = "XMS_WMQI_4";

    /// <summary>
    /// Assign the Probe ID for the
    /// ConnectionMulticastSupport OnMessage Callback method.
    /// Class: ConnectionMulticastSupport
    /// Method: OnMessage
    /// </summary>
    /// <remarks>
    /// To complete a function track of this method see the trace for this
    /// method and the probe id number
    /// /// </remarks>
    internal const string ConnectionMulticastSupport_OnMessage_2 = "XMS_WMQI_5";

     /// <summary>
    /// Assign the Probe ID for the
    /// RTT Incoming HandleMessage method.
    /// Class: RTTIncoming
    /// Method: HandleMessage
    /// </summary>
    /// <remarks>
    /// To complete a function track of this method see the trace for this
    /// method and the probe id number
    /// /// </remarks>
    internal const string RTTIncoming_HandleMessage_1 = "XMS_WMQI_6";

     /// <summary>
    /// Assign the Probe ID for the
    /// SessionDispatcher Run method.
    /// Class: SessionDispatcher
    /// Method: Run
    /// </summary>
    /// <remarks>
    /// To complete a function track of this method see the trace for this
    /// method and the probe id number
    /// /// </remarks>
    internal const string SessionDispatcher_Run_1 = "XMS_WMQI_7";

 };
}
