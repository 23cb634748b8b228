namespace IBM.XMS.WCF
{
	using System;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using IBM.XMS.WCF.NLS;

	/// <summary>
	///
	///  - Transaction related notification/helper class
	/// </summary>
	public class LocalTransactionNotifications
	{
		// This is static, since all object instances will require tracing and the
		// expense of creating an instance of this object per object is not warrented
		private static TraceHelper trace_ = new TraceHelper(typeof(LocalTransactionNotifications));

		/// <summary>
		///
		/// </summary>
		private class NotifyListener_GetCurrentContext
		{
			private LocalTransactionManager.TransactionContext context_;

			/// <summary>
			///
			/// </summary>
			/// <param name="context">TransactionContext</param>
			public NotifyListener_GetCurrentContext(LocalTransactionManager.TransactionContext context)
			{
				if (trace_.EntryEnabled) trace_.Entry("<init>NotifyListener_GetCurrentContext(LocalTransactionManager.TransactionContext)", new object[] { context });

				context_ = context;

				if (trace_.EntryEnabled) trace_.Exit("<init>NotifyListener_GetCurrentContext(LocalTransactionManager.TransactionContext)");
			}

			/// <summary>
			///
			/// </summary>
			public LocalTransactionManager.TransactionContext CurrentContext
			{
				get
				{
					return context_;
				}
			}
		}

		// -------- Native transports modification notifications -------- //
		/// <summary>
		///
		/// </summary>
		internal class TransactionContextOperationContextExtension : IExtension<OperationContext>
		{
			private LocalTransactionManager.TransactionContext context_;

			/// <summary>
			///
			/// </summary>
			/// <param name="context">TransactionContext</param>
			public TransactionContextOperationContextExtension(LocalTransactionManager.TransactionContext context)
			{
				if (trace_.EntryEnabled) trace_.Entry("<init>TransactionContextOperationContextExtension(LocalTransactionManager.TransactionContext)", new object[] { context });

				context_ = context;

				if (trace_.EntryEnabled) trace_.Exit("<init>TransactionContextOperationContextExtension(LocalTransactionManager.TransactionContext)");
			}

			/// <summary>
			///
			/// </summary>
			/// <param name="owner">OperationContext</param>
			public void Attach(OperationContext owner)
			{
				if (trace_.EntryEnabled) trace_.Entry("Attach(OperationContext)", new object[] { owner });

				if (trace_.EntryEnabled) trace_.Exit("Attach(OperationContext)");
			}

			/// <summary>
			///
			/// </summary>
			/// <param name="owner">OperationContext</param>
			public void Detach(OperationContext owner)
			{
				if (trace_.EntryEnabled) trace_.Entry("Detach(OperationContext)", new object[] { owner });

				if (trace_.EntryEnabled) trace_.Exit("Detach(OperationContext)");
			}

			/// <summary>
			///
			/// </summary>
			public LocalTransactionManager.TransactionContext CurrentContext
			{
				get
				{
					return context_;
				}
			}
		}


		/// <summary>
		///
		/// </summary>
		public enum StateNotification
		{
			OPERATION_INVOKE_START,
			OPERATION_OK,
			OPERATION_FAILED
		};

		/// <summary>
		///
		/// </summary>
		/// <param name="notification">type</param>
		/// <param name="manager">LocalTransactionManager</param>
		/// <returns></returns>
		public static object ProcessListenerNotification(Type notification, LocalTransactionManager manager)
		{
			if (trace_.EntryEnabled) trace_.Entry("ProcessListenerNotification(Type,LocalTransactionManager)", new object[] { notification, manager });

			object result = null;

			if (notification == typeof(NotifyListener_GetCurrentContext))
			{
				// manager.CurrentContext is read without the manager's lock, so it may already be
				// stale when the caller uses it.
				result = new NotifyListener_GetCurrentContext(manager.CurrentContext);
			}

			if (trace_.EntryEnabled) trace_.Exit("ProcessListenerNotification(Type,LocalTransactionManager)", result);
			return result;
		}

		/// <summary>
		///
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="currentOpContext">OperationContext</param>
		/// <param name="listener">IChannelListener</param>
		/// <returns></returns>
		private static T SendListenerNotification<T>(OperationContext currentOpContext, IChannelListener listener) where T : class
		{
			if (trace_.EntryEnabled) trace_.Entry("SendListenerNotification<T>(OperationContext,IChannelListener)", new object[] { currentOpContext, listener });

			T result = null;

			// Determin if the listener is available
			if (listener != null)
			{
				// A listener takes priority; the operation's channel is asked only when there is
				// no listener. This returns null when neither source is available.
				result = listener.GetProperty<T>();
			}
			else if (currentOpContext != null && currentOpContext.Channel != null)
			{
				result = currentOpContext.Channel.GetProperty<T>();
			}

			if (trace_.EntryEnabled) trace_.Exit("SendListenerNotification<T>(OperationContext,IChannelListener)", result);
			return result;
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="type">StateNotification</param>
		/// <param name="currentOpContext">OperationContext</param>
		/// <param name="listener">IChannelListener</param>
		/// <returns></returns>
		public static bool UpdateTransactionState(StateNotification type, OperationContext currentOpContext, IChannelListener listener)
		{
			if (trace_.EntryEnabled) trace_.Entry("UpdateTransactionState(StateNotification,OperationContext,IChannelListener)", new object[] { type, currentOpContext, listener });

			bool result = false;

			// Runs at operation start: this moves the manager's current context onto the
			// OperationContext, then frees the manager for the next receive.
			if (type == StateNotification.OPERATION_INVOKE_START)
			{
				// Get the current context from the runtime
				LocalTransactionManager.TransactionContext tranContext =
					SendListenerNotification<NotifyListener_GetCurrentContext>(currentOpContext, listener).CurrentContext;

				// The FFST only records the fault and does not stop execution. A null context will
				// still fail on the ReleaseScopeFromManager call below.
				if (tranContext == null)
				{
					FFDCHelper.WriteFFST("LocalTransactionNotification.SendNotification",
						"WCF013001", null, new object[] { type });
				}

				// Add the context to the current invoked object
				// An operation can only have one context, so if we find
				// one already created, we are aborting the addition
				TransactionContextOperationContextExtension sourceContext =
					currentOpContext.Extensions.Find<TransactionContextOperationContextExtension>();
				if (sourceContext != null)
				{
					if (trace_.DebugEnabled) trace_.Debug("ERROR: ContextExtension already exists on OperationContext", null);
				}
				// The extension is added even when one already exists. Find then returns only one
				// of them, so the OK and FAILED paths act on a single context.
				currentOpContext.Extensions.Add(
					new TransactionContextOperationContextExtension(tranContext));

				// This operation has a context associated with it, so
				//  => demote the scope from the manager
				result = tranContext.ReleaseScopeFromManager();
			}
			else if (type == StateNotification.OPERATION_OK)
			{
				// Find the context (which was given to the OperationContext at
				//  the enlist point) - advice what is does with the messages
				TransactionContextOperationContextExtension sourceContext =
					currentOpContext.Extensions.Find<TransactionContextOperationContextExtension>();

				if (sourceContext == null)
				{
					FFDCHelper.WriteFFST("LocalTransactionNotification.SendNotification",
						"WCF013002", null, new object[] { type });
				}

				LocalTransactionManager.TransactionContext tranContext = sourceContext.CurrentContext;

				if (tranContext == null)
				{
					FFDCHelper.WriteFFST("LocalTransactionNotification.SendNotification",
						"WCF013003", null, new object[] { type });
				}

				// Make appropriate decision to COMMIT or ROLLBACK
				result = tranContext.Commit();
			}
			else if (type == StateNotification.OPERATION_FAILED)
			{
				LocalTransactionManager.TransactionContext tranContext = null;

				// A failure may come before OPERATION_INVOKE_START attached a context, or with no
				// OperationContext at all. In that case the manager's current context, reached
				// through the listener, is rolled back instead.
				if (currentOpContext != null)
				{
					// Find the context (which was given to the OperationContext at
					//  the enlist point) - advice what is does with the messages
					TransactionContextOperationContextExtension sourceContext =
						currentOpContext.Extensions.Find<TransactionContextOperationContextExtension>();

					if (sourceContext != null)
					{
						tranContext = sourceContext.CurrentContext;

						if (tranContext == null)
						{
							FFDCHelper.WriteFFST("LocalTransactionNotification.SendNotification",
								"WCF013004", null, new object[] { type });
						}

					}
				}

				// IF we did not get a context from the Operation Context,
				//  go get it from the Listener
				if (tranContext == null)
				{
					if (listener == null)
					{
						FFDCHelper.WriteFFST("LocalTransactionNotification.SendNotification",
							"WCF013005", null, new object[] { type });
					}

					// Get the current context from the runtime
					NotifyListener_GetCurrentContext currentNotification =
						SendListenerNotification<NotifyListener_GetCurrentContext>(currentOpContext, listener);
					if (currentNotification != null)
					{
						tranContext = currentNotification.CurrentContext;
					}
				}

				if (tranContext == null)
				{
					FFDCHelper.WriteFFST("LocalTransactionNotification.SendNotification",
						"WCF013006", null, new object[] { type });
				}

				result = tranContext.Rollback();
			}
			else
			{
				FFDCHelper.WriteFFST("LocalTransactionNotification.SendNotification",
					"WCF013007", null, new object[] { type });
			}

			if (trace_.EntryEnabled) trace_.Exit("UpdateTransactionState(StateNotification,OperationContext,IChannelListener)", result);
			return result;
		}

	}
}
