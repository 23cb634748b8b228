namespace IBM.XMS.WCF
{
	using System;
	using System.Threading;
	using System.ServiceModel;


	using IBM.XMS.WCF.NLS;

	/// <summary>
	///
	/// </summary>
	public class LocalTransactionManager
	{
		// Class to monitor the manager, and the manage the operation
		//   of transacted communications over XMS

		// This is static, since all object instances will require tracing and the
		// expense of creating an instance of this object per object is not warrented
		private static TraceHelper trace_ = new TraceHelper(typeof(LocalTransactionManager));

		// LOCK object(s)
		private object thisLock_ = new object();

		// Variables used by the SetAsCurrent and ReleaseCurrent methods to
		// hand off the role of managerCurrentContext_ from one
		// TransactionContext to another without creating a deadlock
		private AutoResetEvent CancelCallFreeEvent_;
		/// <summary>
		/// Starts signalled, so the first SetAsCurrent passes straight through. As an
		/// AutoResetEvent, each Set lets exactly one waiter through and then resets.
		/// </summary>
		private AutoResetEvent managerContextFreeEvent_;

		// Binding parameters object
		private AdditionalBindingParameters bindingParameters_;

		// State variables
		private bool enabled_;

		//  Variables used by SetAsCurrent and ReleaseCurrent
		private TransactionContext currentContext_;
		/// <summary>
		/// Set by CancelSetAsCurrent to a context whose pending SetAsCurrent must return false
		/// instead of being granted the manager. Cleared by that SetAsCurrent.
		/// </summary>
		private TransactionContext cancelContext_;

		/// <summary>
		///
		/// </summary>
		/// <param name="binding">AdditionalBindingParameters</param>
		public LocalTransactionManager(AdditionalBindingParameters binding)
		{
			// A null binding leaves both events unallocated and enabled_ false. Every method that
			// touches the events checks enabled_ first, so they are never used in that case.
			if (trace_.EntryEnabled) trace_.Entry("<init>LocalTransactionManager(AdditionalBindingParameters)", new object[] { binding });

			// This object uses the bnding informaotn extensively, the
			// object must be provided
			if (binding == null)
			{
				enabled_ = false;
			}
			else
			{
				// These objects are for hand-off when executing SetAsCurrent and
				// ReleaseCurrent methods
				managerContextFreeEvent_ = new AutoResetEvent(true);
				CancelCallFreeEvent_ = new AutoResetEvent(true);

				bindingParameters_ = binding;
				// Even with a binding, a non-transacted channel disables the manager.
				// CreateContext then returns null, so callers must handle a null context.
				enabled_ = bindingParameters_.Transacted;
			}

			if (trace_.EntryEnabled) trace_.Exit("<init>LocalTransactionManager(AdditionalBindingParameters)");
		}

		/// <summary>
		///
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return enabled_;
			}
		}

		/// <summary>
		///
		/// </summary>
		public TransactionContext CurrentContext
		{
			get
			{
				return currentContext_;

			}
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="xmsSessionResource">XmsSessionResource</param>
		/// <returns>TransactionContext</returns>
		public TransactionContext CreateContext(XmsSessionResource xmsSessionResource)
		{
			if (trace_.EntryEnabled) trace_.Entry("CreateContext(XmsSessionResource)", new object[] { xmsSessionResource });

			TransactionContext tranContext = null;

			// Create the instance, if the items are available
			if (enabled_)
			{
				tranContext = new TransactionContext(this, xmsSessionResource);
			}

			if (trace_.EntryEnabled)  trace_.Exit("CreateContext(XmsSessionResource)", tranContext);
			return tranContext;
		}

		/// <summary>
		///
		/// </summary>
		public void RollbackCurrentContext()
		{
			if (trace_.EntryEnabled) trace_.Entry("RollbackCurrentContext()");

			// Read once into a local, because another thread can release the current context
			// between the null test and the Rollback call.
			TransactionContext localctx = CurrentContext;

			if (localctx != null)
			{
				// We don't care what happened, only that we want to roll
				//   back if there was a context in use.
				localctx.Rollback();
			}

			if (trace_.EntryEnabled) trace_.Exit("RollbackCurrentContext()");
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="context">TransactionContext</param>
		/// <returns>bool</returns>
		private bool SetAsCurrent(TransactionContext context)
		{
			if (trace_.EntryEnabled) trace_.Entry("SetAsCurrent(TransactionContext)", new object[] { context });

			bool result = false;
			bool CurrentContextExists = false;

			// If we are not enabled, just get out
			if (enabled_)
			{
				// Loops until this context becomes current. Each pass consumes one signal of
				// managerContextFreeEvent_ outside the lock, so waiting never blocks a thread that
				// needs thisLock_ to release the manager.
				do
				{
					CurrentContextExists = false;

					// IF the event is in the Free State, then allow this
					// thread to proceed
					managerContextFreeEvent_.WaitOne();

					// LOCK
					lock (thisLock_)
					{
						// If this is the request to Cancel Promotion, just
						// remove this out of the sequence
						if (cancelContext_ != null && Object.ReferenceEquals(context, cancelContext_))
						{
							cancelContext_ = null;

							// Set this event, so that the next
							//   set can occur
							CancelCallFreeEvent_.Set();

							// The manager is still free, so pass on the signal consumed above
							if (currentContext_ == null)
							{
								managerContextFreeEvent_.Set();
							}

							if (trace_.EntryEnabled) trace_.Exit("SetAsCurrent(TransactionContext)", false, 1);
							return false;
						}

						// If there is a current context
						if (currentContext_ != null)
						{
							// The wait must occur outside of the critical
							//   section, so set up for the wait
							CurrentContextExists = true;
						}
						else
						{
							// set the current context
							currentContext_ = context;
						}

						// If there is a waiting request for completion...
						if (cancelContext_ != null) {
							// ..... let that request process:
							managerContextFreeEvent_.Set();
							// Passes the signal on to the cancelling waiter. The thread yields
							// while still holding thisLock_, so that waiter can get through the
							// event but will then block on the lock until this pass ends.
							if (CurrentContextExists)
							{
								// Now that that request is set to process, if there
								// is nothing else to do, wait for that request to finish
								Thread.Sleep(0);
							}
						}
					} // UNLOCK
				}
				while (CurrentContextExists);

				// If all is successful, the result is TRUE
				result = true;
			}

			if (trace_.EntryEnabled) trace_.Exit("SetAsCurrent(TransactionContext)", result, 2);
			return result;
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="context">TransactionContext</param>
		/// <returns>bool</returns>
		private bool CancelSetAsCurrent(TransactionContext context)
		{
			// Holding CancelCallFreeEvent_ keeps a second cancel from overwriting cancelContext_
			// before the first cancelled SetAsCurrent has consumed it. SetAsCurrent sets the event
			// again.
			if (trace_.EntryEnabled) trace_.Entry("CancelSetAsCurrent(TransactionContext)", new object[] { context });
			bool result = false;

			// If we are not enabled, just get out
			if (enabled_)
			{
				// In the case of a CancelSetCurrent, must allow any
				// thread to resolve without any other being able to
				// get in
				CancelCallFreeEvent_.WaitOne(); // wait for the finish

				// LOCK
				lock (thisLock_)
				{
					// Well, sadly, there is the possibilty that the
					// currentContext_ can be promoted during the pending
					// request and the requested context can be the same
					// as the promoted context. If this is the case, a ReleaseCurrent()
					// can be actioned here. If this does not occur, the
					// request cancel cannot be resolved
					if (Object.ReferenceEquals(context, currentContext_))
					{
						// CASE @: Release current
						result = ReleaseCurrent(context);

						// Set the Call Cancel Event, so that it can be exited
						CancelCallFreeEvent_.Set();
					}
					else
					{
						// CASE !@: Set the Call Cancel Event

						// set the cancel context, so that the pending request
						//   will not be granted to this context
						cancelContext_ = context;

						// Indicate that free, so that the pending request
						//   will finish
						managerContextFreeEvent_.Set();
						// In this branch the event stays reset until the blocked SetAsCurrent for
						// this context sees cancelContext_ and sets it.
						result = true; // CallCancel has been processed
					}
				} // UNLOCK
			}

			if (trace_.EntryEnabled) trace_.Exit("CancelSetAsCurrent(TransactionContext)", result);
			return result;
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="context">TransactionContext</param>
		/// <returns>bool</returns>
		private bool ReleaseCurrent(TransactionContext context)
		{
			if (trace_.EntryEnabled) trace_.Entry("ReleaseCurrent(TransactionContext)", new object[] { context });

			bool result = false;

			// If we are not enabled, just get out
			if (enabled_)
			{
				// LOCK
				lock (thisLock_)
				{
					// Check that this object has exclusive use of the manager
					if (Object.ReferenceEquals(context, currentContext_))
					{
						// Set the current context to NULL
						currentContext_ = null;

						// Set the event for the next waiting SetAsCurrent
						//  event
						managerContextFreeEvent_.Set();
						// Only the holder clears currentContext_. A stale release returns false
						// and leaves the event alone, so the manager is never signalled free
						// twice.
						result = true;
					}
					else
					{
						// CancelCurrent was performed (explicitly or implicitly)
						// by a competing thread
						if (trace_.DebugEnabled) trace_.Debug("WARNING: Specified context does not have exclusive use of the manager", context, currentContext_);
					}

				} // UNLOCK
			}

			if (trace_.EntryEnabled) trace_.Exit("ReleaseCurrent(TransactionContext)", result);
			return result;
		}

		/// <summary>
		///
		/// </summary>
		public class TransactionContext
		{
			// At XMS session level, the Context can be in a number of states
			private enum ContextState
			{
				Disabled = 0,
				Free = 1,
				Active = 2,
				WaitingPromotion = 3,
				Promoted = 4,
				Closed = 5
			};

			// At Transaction level, the Context can be in a number of states
			private enum TransactionState
			{
				None = 0,
				WorkEnlisted = 1,
				WaitingCommit = 2,
				WaitingRollback = 3,
			}

			// Instance variables
			private bool closeWhenPendingWorkComplete_;
			private bool xmsSessionResourceActive_;
			/// <summary>
			/// Applied again by every successful Entry. When true, Commit and Rollback finish the
			/// transaction at once through Complete.
			/// </summary>
			private bool autoComplete_ = true;		// Default to TRUE

			// State Variables
			private ContextState contextState_;
			private TransactionState tranState_;

			// XMS Object variables
			private ISession xmsSession_;
			private XmsSessionResource xmsSessionResource_;

			// Opject used to monitor the use of a context
			private AutoResetEvent contextFree_;
			/// <summary>
			/// False once contextFree_ has been closed. Guards against closing the event twice; a
			/// later WaitOne on the closed handle throws, which Entry treats as failure.
			/// </summary>
			private bool contextFreeEventActive_;

			// Owning manager of this context
			private LocalTransactionManager manager_;

			// LOCK object(s)
			private object thisLock_ = new object();

			/// <summary>
			///
			/// </summary>
			/// <param name="manager">LocalTransactionManager</param>
			/// <param name="xmsSessionResource">XmsSessionResource</param>
			public TransactionContext(LocalTransactionManager manager, XmsSessionResource xmsSessionResource)
			{
				if (trace_.EntryEnabled) trace_.Entry("<init>TransactionContext(LocalTransactionManager,XmsSessionResource)", new object[] { manager, xmsSessionResource });

				// Check that we have already been validated to a point
				if (manager == null || xmsSessionResource == null)
				{
					FFDCHelper.WriteFFST("LocalTransactionManager.TransactionContext.constructor",
						"WCF012001", this, new object[] { manager, xmsSessionResource });
				}

				// Create a wait event
				contextFree_ = new AutoResetEvent(true);
				contextFreeEventActive_ = true;

				// Initialise XMS objects
				xmsSessionResource_ = xmsSessionResource;
				xmsSessionResource_.AddReference();
				// Paired with RemoveReference in Close(false). The flag makes sure the reference
				// is dropped only once.
				xmsSessionResourceActive_ = true;
				xmsSession_ = xmsSessionResource.Session;

				// Context related stuff
				manager_ = manager;
				// When the manager is disabled the context starts Disabled. IsOpen then stays
				// false, and every operation becomes a no-op that returns false.
				contextState_ = manager_.IsEnabled ? ContextState.Free : ContextState.Disabled;
				tranState_ = TransactionState.None;

				if (trace_.EntryEnabled) trace_.Exit("<init>TransactionContext(LocalTransactionManager,XmsSessionResource)");

			}

			/// <summary>
			///
			/// </summary>
			public bool IsEnabled
			{
				get
				{
					return contextState_ != ContextState.Disabled;
				}
			}

			/// <summary>
			///
			/// </summary>
			/// <param name="allowEnlistedWorkToComplete">bool</param>
			/// <returns>bool</returns>
			public bool Close(bool allowEnlistedWorkToComplete)
			{
				if (trace_.EntryEnabled) trace_.Entry("Close(bool)", new object[] { allowEnlistedWorkToComplete });
				bool result = true;

				// lock context changes
				lock (thisLock_)
				{
					// If currently performing some transacted work, then
					// process a request to block any more work,
					// and if requested, allow the existing work to complete
					if (allowEnlistedWorkToComplete &&
						(tranState_ == TransactionState.WorkEnlisted ||
						 tranState_ == TransactionState.WaitingCommit ||
						 tranState_ == TransactionState.WaitingRollback))
					{
						// Only marks the close and shuts the entry event so no new work enters.
						// The real Close(false) runs from Cancel once Complete or Cancel ends the
						// pending work.
						closeWhenPendingWorkComplete_ = true;

						// Stop any other call proceeding with work
						if (contextFreeEventActive_)
						{
							contextFreeEventActive_ = false;
							contextFree_.Close();
						}
					}
					else
					{
						// If the object is already closed, do nothing
						if (contextState_ != ContextState.Closed && contextState_ != ContextState.Disabled)
						{
							// Ensure that the Manager does not have an attachment to
							// this context
							ReleaseScopeFromManager();

							// Clear any forced close is in the wings
							closeWhenPendingWorkComplete_ = false;

							tranState_ = TransactionState.None;
							contextState_ = ContextState.Closed;

							// Stop any other call proceeding with work
							if (contextFreeEventActive_)
							{
								contextFreeEventActive_ = false;
								contextFree_.Close();
							}

							//  Close the XMS objects
							if (xmsSessionResourceActive_)
							{
								xmsSessionResourceActive_ = false;
								xmsSessionResource_.RemoveReference(true);
								xmsSessionResource_ = null;
							}
						}
					}
				} // unlock

				if (trace_.EntryEnabled) trace_.Exit("Close(bool)", result);
				return result;
			}

			/// <summary>
			///
			/// </summary>
			/// <returns>bool</returns>
			public bool Entry()
			{
				if (trace_.EntryEnabled) trace_.Entry("Entry()");

				bool result = false;

				// Don't bother if the context is closed, or
				// the context is marked for closure
				if (IsOpen() && !closeWhenPendingWorkComplete_)
				{

					try
					{
						// Wait for control of the context
						Boolean contextWasFree = contextFree_.WaitOne();

						// Just a double check, although a little oddly placed.
						//   --> Although this can be tested as a aWaitOne(0) above, the
						//       block above has indicated that a wait was performed.
						if (contextWasFree)
						{
							lock (thisLock_)
							{
								// Perform the final test on whether the close
								// has been requested
								if (contextState_ == ContextState.Free && !closeWhenPendingWorkComplete_)
								{
									// set the context to Active
									contextState_ = ContextState.Active;
									tranState_ = TransactionState.None;
									autoComplete_ = true;
									result = true;
								}
							}	// UNLOCK
						}
					}
					catch
					{
						// This can only happen if it has been set to a close
						// close state, whilst waiting for the Context State to
						// become stable
						result = false;
					}

				}

				if (trace_.EntryEnabled) trace_.Exit("Entry()", result);
				return result;
			}

			/// <summary>
			///
			/// </summary>
			public void Cancel()
			{
				if (trace_.EntryEnabled) trace_.Entry("Cancel()");

				lock (thisLock_)
				{
					// Don't bother if the context is closed, since
					// the close methods release the context as appropriate
					if (IsOpen())
					{
						// Ensure that the Manager does not have an attachment to
						// this context
						ReleaseScopeFromManager();

						// Clear down any references
						contextState_ = ContextState.Free;
						tranState_ = TransactionState.None;

						// A close deferred by Close(true) runs here, after the state has been
						// reset to Free. Close(false) then takes the lock again on the same
						// thread, which C# monitors allow.
						if (closeWhenPendingWorkComplete_)
						{
							// Clear any forced close is in the wings
							closeWhenPendingWorkComplete_ = false;

							// Close down the context
							Close(false);
						}
						else
						{
							// set the context, so that other context consumer
							//   can enter the context
							contextFree_.Set();
						}
					}

				}	// UNLOCK

				if (trace_.EntryEnabled) trace_.Exit("Cancel()");
			}

			/// <summary>
			///
			/// </summary>
			/// <returns>bool</returns>
			public bool PromoteScopeToManager()
			{
				if (trace_.EntryEnabled) trace_.Entry("PromoteScopeToManager()");

				bool result = false;
				bool doPromotion = false;

				lock (thisLock_)
				{
					// A Scope can only get promoted if both
					//  1. the context is active, and
					//  2. the context has not been promoted already
					if (IsOpen() && contextState_ == ContextState.Active)
					{
						// Move the Scope to a waiting state
						// whilst the manager trys to make it current
						contextState_ = ContextState.WaitingPromotion;
						// The state is changed under the context lock, but SetAsCurrent is called
						// outside it. SetAsCurrent can block until another context releases the
						// manager, and that release needs this context's lock.
						doPromotion = true;
					}
				}

				// Don't call SetAsCurrent within the lock()
				//  -> trying to avoid dead lock situation
				if (doPromotion)
				{
					// Set this context for use by the Manager. Under no
					// circumstances should the call be made with the
					// manager lock being held, otherwise a dead lock
					// condition can occur
					result = manager_.SetAsCurrent(this);

					// Verify the contexts state, before marking as success
					lock (thisLock_)
					{
						// Any other state here means ReleaseScopeFromManager, Cancel or Close ran
						// while this thread waited, so the grant is not kept.
						if (contextState_ == ContextState.WaitingPromotion)
						{
							// Move to the correct state, ie, Promoted if the manager
							// state was set correctly, otherwise indicate failure
							contextState_ = result ? ContextState.Promoted : ContextState.Active;
						}
						else
						{
							// CancelActiveWork occurred, or the Context was
							// closed asynchronously
							result = false;
						}
					}
				}

				if (trace_.EntryEnabled) trace_.Exit("PromoteScopeToManager()", result);
				return result;

			}

			/// <summary>
			///
			/// </summary>
			/// <returns>bool</returns>
			public bool ReleaseScopeFromManager()
			{
				if (trace_.EntryEnabled) trace_.Entry("ReleaseScopeFromManager()");

				bool result = false;

				lock(thisLock_)
				{
					// Scope can only be released is the context is
					// considered open
					if (IsOpen())
					{
						// Are we the exclusive user of the manager
						if(contextState_ == ContextState.Promoted)
						{
							// Release the scope exclusivity from the manager
							result = manager_.ReleaseCurrent(this);
						}
						// Are we 'waiting' for the scope exclusivity from the manager
						else if(contextState_ == ContextState.WaitingPromotion)
						{
							// Cancel the wait for the scope exclusivity from the manager
							result = manager_.CancelSetAsCurrent(this);
						}

						// A context in neither Promoted nor WaitingPromotion leaves result false,
						// so its state is left as it was.
						if (result)
						{
							// We now have no managment of the context
							contextState_ = ContextState.Active;
						}
					}
				}

				if (trace_.EntryEnabled) trace_.Exit("ReleaseScopeFromManager()", result);
				return result;
			}

			/// <summary>
			///
			/// </summary>
			/// <returns>bool</returns>
			public bool WorkEnlisted()
			{
				if (trace_.EntryEnabled) trace_.Entry("WorkEnlisted()");

				bool result = false;

				// Update the contexts trnasaction state. Special case to
				// ignore the 'enlist' work if a context close request has
				// been received
				lock(thisLock_)
				{
					if (IsOpen() && !closeWhenPendingWorkComplete_)
					{
						// Update the transaction state, if no work has
						// yet been done, or a prior enlist has occured
						if (tranState_ == TransactionState.None  || tranState_ == TransactionState.WorkEnlisted)
						{
							tranState_ = TransactionState.WorkEnlisted;
							result = true;
						}
					}

				}	// UNLOCK

				if (trace_.EntryEnabled) trace_.Exit("WorkEnlisted()", result);
				return result;
			}

			/// <summary>
			///
			/// </summary>
			/// <returns>bool</returns>
			public bool Commit()
			{
				if (trace_.EntryEnabled) trace_.Entry("Commit()");

				bool result = false;

				lock (thisLock_)
				{
					// Check if context is OPEN before Committing
					if (IsOpen())
					{
						// With no enlisted work the state stays None. Complete then skips the
						// session commit but still frees the context.
						if(IsWorkEnlisted())
						{
							// Mark that a Commit is to occur
							tranState_ = TransactionState.WaitingCommit;
							result = true;

						}

						// if Autocomplete is true, the complete() method executes a commit on
						// the enlisted XMS Session and then releases the context
						if (autoComplete_)
						{
							// This replaces the earlier result. With autoComplete_ true the method
							// reports whether the context was open, not whether work was enlisted.
							result = Complete();
						}
					}
				}
				if (trace_.EntryEnabled) trace_.Exit("Commit()", result);
				return result;
			}

			/// <summary>
			///
			/// </summary>
			/// <returns>bool</returns>
			public bool Rollback()
			{
				if (trace_.EntryEnabled) trace_.Entry("Rollback()");

				bool result = false;

				lock (thisLock_)
				{
					// Check if context is OPEN before Rolling Back.
					if (IsOpen())
					{
						if(IsWorkEnlisted())
						{
							// Mark that a Rollback is to occur
							tranState_ = TransactionState.WaitingRollback;
							result = true;
						}

						// if Autocomplete is true, the complete() method executes a rollback on
						// the enlisted XMS Session and then releases the context
						if (autoComplete_)
						{
							result = Complete();
						}
					}

				}	// UNLOCK

				if (trace_.EntryEnabled) trace_.Exit("Rollback()", result);
				return result;
			}

			/// <summary>
			///
			/// </summary>
			/// <returns>bool</returns>
			public bool Complete()
			{
				if (trace_.EntryEnabled) trace_.Entry("Complete()");

				bool result = false;

				lock (thisLock_)
				{
					if (IsOpen())
					{
						// If there has been work enlisted with a
						// Commit indicated, action the commit
						if (tranState_ == TransactionState.WaitingCommit)
						{
							// Commit the operation
							xmsSession_.Commit();
						}
						// If there has been work enlisted with a
						// rollback indicated, or other, there may
						// or may not be some work, but a roll back
						// action will work, nonetheless
						else if ((tranState_ == TransactionState.WaitingRollback) ||
								 (tranState_ == TransactionState.WorkEnlisted))
						{
							try
							{
								// Rollback the operation
								xmsSession_.Rollback();
							}
							catch (IllegalStateException)
							{
								// This can occur if the Close has been
								// actioned, and there has been no enlisted
								// work performed!
							}
						}

						// Clear the Context
						Cancel();
						result = true;
					}
				}

				if (trace_.EntryEnabled) trace_.Exit("Complete()", result);
				return result;
			}

			/// <summary>
			///
			/// </summary>
			/// <param name="value">bool</param>
			public void SetAutoComplete(bool value)
			{
				// Can always set this property until the object is closed.
				lock (thisLock_) {

					// if context is OPEN, then set it
					if (IsOpen())
					{
						autoComplete_ = value;
					}
				}
			}

			/// <summary>
			///
			/// </summary>
			/// <returns>bool</returns>
			private bool IsOpen()
			{
				return contextState_ != ContextState.Disabled && contextState_ != ContextState.Closed;
			}

			/// <summary>
			///
			/// </summary>
			/// <returns>bool</returns>
			private bool IsWorkEnlisted()
			{
				// If there has been some enlisted work,
				// any plyload indicated will be sufficient
				return (tranState_ == TransactionState.WorkEnlisted ||
						tranState_ == TransactionState.WaitingCommit ||
						tranState_ == TransactionState.WaitingRollback);
			}

		}
	}
}
