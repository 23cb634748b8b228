/*
 * Concrete factory that gives each connection passed in its own LocalTransactionMgr; a null
 * connection throws ArgumentNullException.
 */
using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
     class LocalTransactionMgrFactory : TransactionMgrFactory
     {
          public LocalTransactionMgrFactory() : base() { }
          public override ITransactionMgr CreateTransactionMgr(ISICoreConnection connection)
          {
               return new LocalTransactionMgr(connection);
          }
     }
}
