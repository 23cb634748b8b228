/*
 * Defines the message group names as public string constants. When one is a TraceComponent's
 * message group, it is looked up whole as a trace table key and used as a TraceSwitch name, so a
 * spec entry XmsUtil=debug, or XmsUtil*=debug once the star is stripped, turns on debug for that
 * group.
 */
using System;

namespace IBM.XMS.Util
{
    /// <summary>
    /// A class acting as a data type to hold all messages group constants
    /// </summary>
    public class TraceGroups
    {
        // ---------------------------------------------------------
        //             Message Groups Constants
        // ---------------------------------------------------------
        public const String TRGRP_COMMS = "XmsComms";
        public const String TRGRP_UTIL  = "XmsUtil";
        public const String TRGRP_CORE  = "XmsCore";
        public const String TRGRP_MFP   = "XmsFormats";
        public const String TRGRP_XMS_INT   = "XmsInternal";
        public const String TRGRP_XMS_EXT   = "XmsExternal";
        public const String TRGRP_MULTICAST = "XmsMulticast";
        public const String TRGRP_SSL   = "XmsSSL";
        public const String TRGRP_SIB_TRM = "XmsSibTRM";
        public const String TRGRP_SIB_JFAP = "XmsSibJFAP";
        public const String TRGRP_SIB_COMMS = "XmsSibComms";
        public const String TRGRP_WMQI = "XmsWmqi";
        /// <summary>
        /// The group lookup compares whole keys, so a spec key of Xms matches neither this group
        /// nor the Xms-prefixed ones.
        /// </summary>
        public const String TRGRP_WMQ_CLIENT = "WMQClient";
        public const String TRGRP_MATCH = "XmsMatchspace";
        public const String TRGRP_ADMIN = "XmsAdmin";
        public const String TRGRP_XMS_CLIENTIMPL = "XmsClientImpl";
        public const String TRGRP_XMS_FACTORIES = "XmsFactories";
        public const String TRGRP_WMQ_COMMON = "XmsCommon";
        public const String TRGRP_WCF = "WcfClient";
			
    }
}
