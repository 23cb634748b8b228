/*
 * Holds at most one uncoordinated transaction for a single core connection, creating it on the
 * first read of Transaction and releasing it after Commit or Rollback, so the next read starts a
 * new one. Callers do their work under the transaction returned by Transaction, then call Commit
 * or Rollback. Close and Dispose roll back any open transaction and mark the manager disposed,
 * after which Transaction, Commit and Rollback throw IllegalStateException.
 */
using System;

using IBM.XMS;
using IBM.XMS.Impl;
using IBM.XMS.Util;

using IBM.XMS.Core;


namespace IBM.XMS.Impl
{
     internal class LocalTransactionMgr : ITransactionMgr
     {
          private static readonly TraceComponent tc = Tr.Register(typeof(LocalTransactionMgr), "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");

          #region fields
          private bool disposed_ = false;
          /// <summary>
          /// Null means no transaction is open; it is set by the Transaction getter and reset to
          /// null by Commit, Rollback and disposal.
          /// </summary>
          private ISIUncoordinatedTransaction transaction_ = null;
          private ISICoreConnection conn_ = null;
          #endregion

          #region construction
          public LocalTransactionMgr(ISICoreConnection conn)
          {
               if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
               try
               {
                    if(conn == null)
                    {
                         if (tc.DebugEnabled)  Tr.Debug(tc, "ctor(): conn == null");
                         // Thrown inside the try block, so the exit trace in the finally block
                         // still runs.
                         throw new ArgumentNullException("conn");
                    }
                    conn_ = conn;
               }
               finally
               {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
               }
          }
          ~LocalTransactionMgr()
          {
               // Passes false, so Dispose(bool) only writes trace here and an open transaction is
               // not rolled back from the finalizer.
               Dispose(false);
          }
          #endregion

          #region methods
          private void Dispose(bool disposing)
          {
               if (tc.EntryEnabled) Tr.Entry(tc, "Dispose");
               // Only explicit disposal rolls back; a second Dispose or Close is a no-op because
               // disposed_ is already true.
               if(disposing && !disposed_)
               {
                    if (transaction_ != null )
                    {
                         transaction_.Rollback();
                         transaction_ = null;
                    }
                    disposed_ = true;
               }
               if (tc.EntryEnabled) Tr.Exit(tc, "Dispose");
          }
          #endregion

          #region properties
          public ISITransaction Transaction { get
          {
               if (tc.EntryEnabled) Tr.Entry(tc, "Transaction_get");
               if (disposed_)
                    throw XMSErrUtil.NewException(typeof(IllegalStateException),
                         "ILLEGAL_STATE_CWSJR1123",
                         new object[] { "Transaction.get_" },
                         null, this, tc, null);

               // Repeated reads return the same transaction until Commit or Rollback clears the
               // field.
               if (transaction_ == null) transaction_ = conn_.CreateUncoordinatedTransaction();
               if (tc.EntryEnabled) Tr.Exit(tc, "Transaction_get");
               return transaction_;
          }}
          #endregion

          #region ITransactionMgr Members

          public void Commit()
          {
               if (tc.EntryEnabled) Tr.Entry(tc, "Commit");
               if (disposed_)
                    throw XMSErrUtil.NewException(typeof(IllegalStateException),
                         "ILLEGAL_STATE_CWSJR1123",
                         new object[] { "Commit" },
                         null, this, tc, null);

               // If Transaction has not been read since the last Commit or Rollback, there is
               // nothing to commit and the call does nothing.
               if (transaction_ != null)
               {
                    transaction_.Commit();
                    // Cleared only after a successful commit; if Commit throws, the same
                    // transaction stays held and can still be rolled back.
                    transaction_ = null;
               }
               if (tc.EntryEnabled) Tr.Exit(tc, "Commit");
          }

          public void Rollback()
          {
               if (tc.EntryEnabled) Tr.Entry(tc, "Rollback");
               if (disposed_)
                    throw XMSErrUtil.NewException(typeof(IllegalStateException),
                         "ILLEGAL_STATE_CWSJR1123",
                         new object[] { "Rollback" },
                         null, this, tc, null);

               if (transaction_ != null)
               {
                    transaction_.Rollback();
                    transaction_ = null;
               }
               if (tc.EntryEnabled) Tr.Exit(tc, "Rollback");
          }

          public void Close()
          {
               if (tc.EntryEnabled) Tr.Entry(tc, "Close");
               // Same as Dispose: an open transaction is rolled back and the manager can no longer
               // be used.
               Dispose();
               if (tc.EntryEnabled) Tr.Exit(tc, "Close");
          }

          #endregion

          #region IDisposable Members

          public void Dispose()
          {
               if (tc.EntryEnabled) Tr.Entry(tc, "Dispose()");
               Dispose(true);
               // Cleanup has already run, so the finalizer is not needed for this object.
               GC.SuppressFinalize(this);
               if (tc.EntryEnabled) Tr.Exit(tc, "Dispose()");
          }

          #endregion
     }
}
