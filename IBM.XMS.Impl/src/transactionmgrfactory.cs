/*
 * Process-wide factory for per-connection transaction managers, whose concrete type is chosen by
 * name and created through reflection on the first read of Instance.
 */
using System;

using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
     abstract class TransactionMgrFactory
     {
          static private volatile TransactionMgrFactory instance_ = null;
          static private string implClass_ = "IBM.XMS.Impl.LocalTransactionMgrFactory";
          /// <summary>
          /// Must be set before Instance is first read; later changes are ignored because the
          /// created instance is cached.
          /// </summary>
          static public string TransactionMgrFactoryClass { get { return implClass_; } set{ implClass_ = value; } }
          static public TransactionMgrFactory Instance { get
          { 
               if (instance_ == null)
               {
                    Type t;
                    lock (typeof(TransactionMgrFactory))
                    {
                         // Type.GetType returns null when the name cannot be resolved, and
                         // CreateInstance then throws.
                         t = Type.GetType(implClass_);
                         instance_ = (TransactionMgrFactory)Activator.CreateInstance(t);
                    }
               }
               return instance_; 
          } }

          protected TransactionMgrFactory() {}

          public abstract ITransactionMgr CreateTransactionMgr(ISICoreConnection connection);
     }
}
