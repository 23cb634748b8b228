using System;

using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
     /// <summary>
     /// Manages the core transaction of a transacted session; made by TransactionMgrFactory.
     /// </summary>
     internal interface ITransactionMgr : IDisposable
     {
          /// <summary>
          /// The core transaction the session's work currently runs under.
          /// </summary>
          ISITransaction Transaction { get; }

          void Commit();

          void Rollback();

          void Close();
     }
}
