using System;
using System.Diagnostics;

using IBM.XMS;
using IBM.XMS.Impl;
using IBM.XMS.Util;

using IBM.XMS.Core;
using IBM.XMS.Formats;


namespace IBM.XMS.Impl
{
	/// <summary>
	/// A TopicSubscriber whose core consumer session is attached to a named durable subscription,
	/// creating or replacing that subscription when needed.
	/// </summary>
	internal class DurableSubscriber : TopicSubscriber
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(DurableSubscriber), "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");

		/// <summary>Constructor for the DurableSubscriber</summary>
        public DurableSubscriber(ISICoreConnection coreConn,
					Session session,
					ConsumerProperties props): base(coreConn, session, props)
		{
		}

		/// <summary>
		/// State of the create loop: NotTried attaches to an existing subscription, TryCreate
		/// creates it first, RequestAlter deletes and recreates it, and Complete ends the loop.
		/// </summary>
		enum CreateControl { NotTried = 1, Complete, RequestAlter, TryCreate }

                /// <summary>
                /// Create the ConsumerSession for this Durable Subscriber
                /// </summary>
                protected override IConsumerSession CreateCoreConsumerSession(ISICoreConnection coreConn, ConsumerProperties props)
		{
			// Entry and Exit traces use the name CreateCoreConsumer, not the method's full name.
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateCoreConsumer()");

			try
			{
				/*
				 * This is the thing we return
				 */
				IConsumerSession rc = null;

				// The client id and the subscription name are combined into the single name the
				// core layer knows the subscription by.
				String clientId = props.ClientId;
				String subName = props.SubName;
				String durableHome = props.DurableSubscriptionHome;

				// 223355
				String subscriptionName = XMSUtils.GetCoreDurableSubName(clientId, subName);

				// This will be an XMS Topic..
				Destination dest = (Destination) props.Destination;

				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "CreateCoreConsumerSession(): subscriptionName = " + subscriptionName);
					Tr.Debug(tc, "CreateCoreConsumerSession(): destName = " + dest.Name);
					Tr.Debug(tc, "CreateCoreConsumerSession(): discriminator = " + dest.DestDiscrim);
					Tr.Debug(tc, "CreateCoreConsumerSession(): selector = " + props.Selector);
					Tr.Debug(tc, "CreateCoreConsumerSession(): readAhead = " + props.ReadAhead);
					Tr.Debug(tc, "CreateCoreConsumerSession(): supportsMultiple = " + props.SupportsMultipleConsumers);
					Tr.Debug(tc, "CreateCoreConsumerSession(): noLocal = " + props.NoLocal);
					Tr.Debug(tc, "CreateCoreConsumerSession(): durableSubHome = " + durableHome);
				}

				// 222649
				if (props.SupportsMultipleConsumers && props.ReadAhead)
				{
					// These warnings are written through Tr.Debug without checking DebugEnabled,
					// so the trace facility decides whether they appear.
					Tr.Debug(tc, "WARNING: shareDurableSubs and readAhead are both ON.");
					Tr.Debug(tc, "  This could lead to all messages being streamed to a single consumer.");
					Tr.Debug(tc, "  which is inefficient.");
				}
				else
					if (!props.SupportsMultipleConsumers && !props.ReadAhead)
				{
					Tr.Debug(tc, "WARNING: shareDurableSubs and readAhead are both OFF.");
					Tr.Debug(tc, "  This prevents the readAhead optimisation from taking place"); 
					Tr.Debug(tc, "  to pass messages pre-emptively to the single consumer.");
					Tr.Debug(tc, "  Performance would be improved if readAhead was DEFAULT or ON");
				}

				/*
				 * This flag indicates the current state of this method processing...
				 */
				CreateControl create_state = CreateControl.NotTried;

				/*
				 * Now, create and attempt to connect to a durable subscription of the give name.
				 *
				 * First of all, convert properties we need to
				 * proper core objects.
				 */
				ISIDestinationAddress topicDest = dest.ConsumerSIDestinationAddress;
				/*
				 * Create selection criteria from selector info.
				 * 195719: Topic selectors are TOPIC_DOMAIN, queues messageSelectors should be QUEUE_DOMAIN.
				 * 195719  and properties should be set outside of try/catch in case of bad selector.
				 */
				ISelectionCriteria selector = null;
				// The selector is parsed once, outside the retry loop, so a bad selector fails at
				// once and is not retried.
				try
				{
					selector = SelectionCriteriaFactory.CreateSelectionCriteria(dest.DestDiscrim, props.Selector, SelectorDomain.Topicspace);
				}
				catch (SIErrorException sieee)
				{
					throw XMSErrUtil.NewException(typeof(XMSException), 
												  "EXCEPTION_RECEIVED_CWSIA0221", 
												  new object[]{sieee, "DurableSubscriber.CreateCoreConsumerSession"},
												  sieee,
												  this,
												  tc,"XMS_IMPL_67");
				}

				/*
				 * For each durable subscriber we create in the client, there are several
				 * things we need to do:
				 * 1) Create the durableSubsciption in the server - it can already exist, or
				 *    we may need to create it
				 * 2) Create the relevant consumer session - this is a child of the Durable Subcription we
				 *    created. This object is what the TopicSubscriber is based on.
				 *
				 * create_state is used to control what to do if there's an exception thrown from either
				 * of these processes...
				 *
				 */
				do
				{
					// Each pass first tries to attach; exceptions move create_state on, and the
					// loop repeats until an attach succeeds and sets Complete.
					try
					{
						/*
						 * Create the durable consumerSession session
						 */
						if (create_state == CreateControl.RequestAlter)
						{
							if (tc.DebugEnabled)
								Tr.Debug(tc, "CreateCoreConsumer(): Attempting to delete subscription: " + subscriptionName);

							// Only reached after a mismatch; the old subscription is deleted so it
							// can be recreated with the current topic, selector and flags.
							coreConn.DeleteDurableSubscription(subscriptionName, durableHome);
							create_state = CreateControl.TryCreate;
						}

						// The durable subscription is created only after a not-found or a delete;
						// the attach call below then runs in the same pass.
						if (create_state == CreateControl.TryCreate)
							coreConn.CreateDurableSubscription(subscriptionName,
											   durableHome,
											   topicDest,
											   selector,
											   props.SupportsMultipleConsumers,
											   props.NoLocal,
											   null /* alt user id */);

						// pick ReliabilityComms.BestEffortNonPersistent to get oldest stream - 222086
						// For Durables, the startup reliability is always express end-to-end
						// 222649: added READ_AHEAD to this call
						rc = coreConn.CreateConsumerSessionForDurableSubscription(
													   subscriptionName,
													   durableHome,
													   topicDest,
													   selector,
													   props.SupportsMultipleConsumers,
													   props.NoLocal,
													   Reliability.BestEffortNonPersistent,//start
													   props.ReadAhead,
													   Reliability.BestEffortNonPersistent,//end
													   false,
													   null);

						// Complete is the only state that ends the loop; every other exit path
						// throws.
						create_state = CreateControl.Complete;

					}// try first CreateConsumerSession
					catch(SIDurableSubscriptionMismatchException sim)
					{
						// The subscription mismatch
						if (create_state != CreateControl.RequestAlter)
						{
							// this is OK! reset state for second chance
							create_state = CreateControl.RequestAlter;

							if (tc.DebugEnabled)
							{
								Tr.Debug(tc, "CreateCoreConsumerSession(): Exception received from CreateDurableSubscription" + sim);
								Tr.Debug(tc, "CreateCoreConsumerSession(): Now try to alter the subscription.");
							}
						}
						else
						{
							// SHOULDN'T GET IN HERE - IF SO, WE WANT TO DEBUG:
							if (tc.DebugEnabled)
								Tr.Debug(tc, "SHOULDN'T HAVE GOT HERE, PLEASE REPORT/INVESTIGATE");

							// A second mismatch straight after delete and recreate is not retried,
							// which stops an endless delete/create cycle.
							throw XMSErrUtil.NewException(typeof(InvalidDestinationException),
														  "EXCEPTION_RECEIVED_CWSIA0221",
														  new object[]{sim, "DurableSubscriber.CreateCoreConsumerSession (#1)"},
														  sim, 
														  this,
														  tc,"XMS_IMPL_68");
						}
					}
					catch(SIConnectionUnavailableException sic)
					{
						// This shouldn't happen, but you never know...
						throw XMSErrUtil.NewException(typeof(IllegalStateException), 
													  "CONN_CLOSED_CWSIA0222", 
													  null,
													  sic,
													  this,
													  tc, null);
					}
					catch(SIDestinationLockedException sidl)
					{
						// This shouldn't happen, but you never know...
						throw XMSErrUtil.NewException(typeof(IllegalStateException), 
													  "DEST_LOCKED_CWSIA0223", 
													  null,
													  sidl,
													  this,
													  tc,null);
					}
					catch(SIDurableSubscriptionNotFoundException)
					{
						// we were NOT trying to create it before
						if (create_state != CreateControl.TryCreate)
						{
							// this is OK! reset state for second chance
							if (tc.DebugEnabled)
								Tr.Debug(tc, "CreateCoreConsumerSession(): The durable subscription could not be found - create it.");

							// Not found on a plain attach means the subscription does not exist
							// yet, so the next pass creates it.
							create_state = CreateControl.TryCreate;
						}
						else
						{
							// Hmmm, apparently its not there...
							if (tc.DebugEnabled)
								Tr.Debug(tc, "The durable subscription was not found after create. Resetting to NOT_TRIED");

							// Not found even after creating it: go back to a plain attach. There
							// is no retry limit, so if this keeps happening the loop never ends.
							create_state = CreateControl.NotTried;
						}
					}
					catch(SINotAuthorizedException sna)
					{
						// Security failures are raised to the caller at once and never retried.
						throw XMSErrUtil.NewException(typeof(SecurityException), 
													  "NOT_AUTH_CWSIA0224", 
													  null,
													  sna,
													  this,
													  tc,null);
					}
					catch(SISelectorSyntaxException ss)
					{
						// This should have been caught in the XMS layer already! WARN! WARN!
						throw XMSErrUtil.NewException(typeof(InvalidSelectorException), 
													  "BAD_SELECT_CWSIA0225", 
													  null,
													  ss,
													  this,
													  tc,null);
					}
					// These are oddities - so we just BIN them off with a warning...
					catch(SIDurableSubscriptionAlreadyExistsException)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "CreateCoreConsumerSession(): Subscription already exists - this may be a timing issue with multiple clients");
							Tr.Debug(tc, "CreateCoreConsumerSession(): since the firs time we tried to connect to it, it didn't exist!");
							Tr.Debug(tc, "resetting create_state to NOT_TRIED");
						}
						// Another client created the subscription between our attach and create,
						// so start again with a plain attach to it.
						create_state = CreateControl.NotTried;
					}
					catch(SINotPossibleInCurrentConfigurationException nposse)
					{
						if (tc.DebugEnabled) Tr.Debug(tc,"The topicSpace is non-permanent or does not exist.");
						// The topic space is non-permanent or missing, so a durable subscription
						// cannot be held on it.
						throw XMSErrUtil.NewException(typeof(XMSException),
													  "BAD_TOPICSPACE_CWSIA0226", 
													  null,
													  nposse,
													  this,
													  tc, null);
					}
					catch (SIException sie)
					{
						// Catch-all for any other core exception. It must stay below the more
						// specific SIException handlers above, or they would never be reached.
						throw XMSErrUtil.NewException(typeof(XMSException),
							"EXCEPTION_RECEIVED_CWSIA0221",
							new object[] { sie, "DurableSubscriberImpl.CreateCoreConsumer (#9)" },
							sie, this, tc,"XMS_IMPL_68");
					}

					// While we didn't end up with a ConsumerSession object.
				} while (create_state != CreateControl.Complete);

				// 222305 update methodID
				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateCoreConsumer(): " + rc);

				// Never null here: the loop only exits with create_state Complete, which is set
				// right after rc is assigned.
				return rc;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateCoreConsumer()");
			}
		}
	}
}
