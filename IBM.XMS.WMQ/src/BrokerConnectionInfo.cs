using System;
using IBM.WMQ;

namespace IBM.XMS.WMQ
{
    /// <summary>
    /// This structure is used to store all the information required for
    /// a successful connection to the Broker and to identify whether
    /// it's a new Broker etc.
    /// </summary>
    internal struct BrokerConnectionInfo
    {
        /// <summary>
        /// Plain value holder with no checks: any field may be null or empty until the connection
        /// code sets it, and copies of the struct do not share later changes.
        /// </summary>
        private String         qMName_;
        private String         controlQ_;
        private String         streamQ_;
        private String         nonDurableSubQueueName_;
        private String         durableSubQueueName_;
        private String         brokerPublishQueue_;
        private String         brokerPublishQueueManager_;
        /// <summary>
        /// Held by reference, so a copy of this struct still points at the same queue manager
        /// object as the original.
        /// </summary>
        private MQSPIQueueManager     brokerQmgr_;
        /// <summary>
        /// Stored as given; nothing here limits the range or ties it to the ControlQ and StreamQ
        /// names below.
        /// </summary>
        private int            brokerVersion_;

        /// <summary>
        /// Stored exactly as set, with no padding or trimming to the object name length.
        /// </summary>
        internal String QMName
        {
            get
            {
                return qMName_;
            }
            set
            {
                qMName_ = value;
            }
        }

        internal MQSPIQueueManager BrokerQMgr
        {
            get
            {
                return brokerQmgr_;
            }
            set
            {
                brokerQmgr_ = value;
            }
        }

        internal int BrokerVersion
        {
            get
            {
                return brokerVersion_;
            }
            set
            {
                brokerVersion_ = value;
            }
        }

        /// <summary>
        /// The Control Queue for Broker
        /// 
        /// New Broker : SYSTEM.BROKER.CONTROL.QUEUE
        /// Old Broker : SYSTEM.JMS.ADMIN.QUEUE
        /// </summary>
        internal String ControlQ
        {
            get
            {
                return controlQ_;
            }
            set
            {
                controlQ_ = value;
            }
        }

        /// <summary>
        /// Stream queue for broker
        /// 
        /// New Broker : SYSTEM.BROKER.DEFAULT.STREAM
        /// Old Broker : SYSTEM.JMS.ND.PUBLICATION
        /// </summary>
        internal String StreamQ
        {
            get
            {
                return streamQ_;
            }
            set
            {
                streamQ_ = value;
            }
        }

        /// <summary>
        /// Queue onto which Applications PUT their Publications
        /// </summary>
        internal String BrokerPublishQueueName
        {
            get
            {
                return brokerPublishQueue_;
            }
            set
            {
                brokerPublishQueue_ = value;
            }
        }

        /// <summary>
        /// Queue Manager that owns BrokerPublishQueueName
        /// </summary>
        internal String BrokerPublishQueueManagerName
        {
        // Both this name and BrokerPublishQueueName may be left null; callers must check before
        // opening the publish queue.
        get
        {
                return brokerPublishQueueManager_;
            }
            set
            {
                brokerPublishQueueManager_ = value;
            }
        }

        /// <summary>
        /// Queue on which to create INbound NonDurable Subscriber messages
        /// </summary>
        internal String NonDurableSubscriberQueueName
        {
            get
            {
                return nonDurableSubQueueName_;
            }
            set
            {
                nonDurableSubQueueName_ = value;
            }
        }

        /// <summary>
        /// Queue on which to create INbound Durable Subscriber messages
        /// </summary>
        internal String DurableSubscriberQueueName
        {
            get
            {
                return durableSubQueueName_;
            }
            set
            {
                durableSubQueueName_ = value;
            }
        }
    }
}
