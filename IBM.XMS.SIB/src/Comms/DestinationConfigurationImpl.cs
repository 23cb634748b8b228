/*
 * Holds a destination's configuration as a read-only snapshot. The constructor takes every setting
 * once, and each virtual property hands back the stored value unchanged, with no validation,
 * defaulting or conversion. Nothing in this class changes a value after construction, so every
 * reader sees the same settings.
 */
using System.Collections;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms
{
	class DestinationConfigurationImpl : IDestinationConfiguration
	{
		/// <summary>
		/// Stores each argument directly in its field and accepts nulls, negative priorities or
		/// counts, and empty names as passed. The routing-path array and the context dictionary are
		/// kept as the same references the caller supplied. A later change the caller makes through
		/// those references therefore shows up through DefaultForwardRoutingPath and
		/// DestinationContext.
		/// </summary>
		public DestinationConfigurationImpl(
			ISIDestinationAddress[] defaultForwardRoutingPath,
			int defaultPriority,
			Reliability defaultReliability,
			string description,
			IDictionary destinationContext,
			CoreDestinationType destinationType,
			string exceptionDestination,
			int maxFailedDeliveries,
			Reliability maxReliability,
			string name,
			string uuid,
			ISIDestinationAddress replyDestination,
			bool producerQOSOverrideEnabled,
			bool receiveAllowed,
			bool receiveExclusive,
			bool sendAllowed)
		{
			defaultForwardRoutingPath_ = defaultForwardRoutingPath;
			defaultPriority_ = defaultPriority;
			defaultReliability_ = defaultReliability;
			description_ = description;
			destinationContext_ = destinationContext;
			destinationType_ = destinationType;
			exceptionDestination_ = exceptionDestination;
			maxFailedDeliveries_ = maxFailedDeliveries;
			maxReliability_ = maxReliability;
			name_ = name;
			uuid_ = uuid;
			replyDestination_ = replyDestination;
			producerQOSOverrideEnabled_ = producerQOSOverrideEnabled;
			receiveAllowed_ = receiveAllowed;
			receiveExclusive_ = receiveExclusive;
			sendAllowed_ = sendAllowed;
		}

		/// <summary>
		/// Returns the stored array itself, so a caller writing into its elements alters what every
		/// later reader of this configuration sees.
		/// </summary>
		public virtual ISIDestinationAddress[] DefaultForwardRoutingPath
		{
			get { return defaultForwardRoutingPath_; }
		}
		public virtual int DefaultPriority
		{
			get { return defaultPriority_; }
		}
		public virtual string ExceptionDestination
		{
			get { return exceptionDestination_; }
		}
		public virtual string Name
		{
			get { return name_; }
		}
		public virtual string UUID
		{
			get { return uuid_; }
		}
		public virtual string Description
		{
			get { return description_; }
		}
		public virtual IDictionary DestinationContext
		{
			get { return destinationContext_; }
		}
		public virtual CoreDestinationType DestinationType
		{
			get { return destinationType_; }
		}
		public virtual Reliability DefaultReliability
		{
			get { return defaultReliability_; }
		}
		public virtual int MaxFailedDeliveries
		{
			get { return maxFailedDeliveries_; }
		}
		public virtual Reliability MaxReliability
		{
			get { return maxReliability_; }
		}
		public virtual ISIDestinationAddress ReplyDestination
		{
			get { return replyDestination_; }
		}
		public virtual bool ProducerQOSOverrideEnabled
		{
			get { return producerQOSOverrideEnabled_; }
		}
		public virtual bool ReceiveAllowed
		{
			get { return receiveAllowed_; }
		}
		public virtual bool ReceiveExclusive
		{
			get { return receiveExclusive_; }
		}
		public virtual bool SendAllowed
		{
			get { return sendAllowed_; }
		}

		
		/// <summary>
		/// Backing fields for the properties above; each is written once, in the constructor, and
		/// read only by its matching getter.
		/// </summary>
		ISIDestinationAddress[] defaultForwardRoutingPath_;
		bool sendAllowed_;
		bool receiveExclusive_;
		bool receiveAllowed_;
		ISIDestinationAddress replyDestination_;
		bool producerQOSOverrideEnabled_;
		string uuid_;
		string name_;
		Reliability maxReliability_;
		int maxFailedDeliveries_;
		string exceptionDestination_;
		CoreDestinationType destinationType_;
		IDictionary destinationContext_;
		string description_;
		Reliability defaultReliability_;
		int defaultPriority_;
	}
}
