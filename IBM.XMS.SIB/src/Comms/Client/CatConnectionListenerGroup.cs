/*
 * Keeps a per-connection list of core connection listeners in an ArrayList with add, remove and
 * clear. Callers get a copied array, so they can iterate while the list changes.
 */
namespace IBM.XMS.SIB.Comms.Client
{
    using System.Collections;
    using IBM.XMS.Core;

    /// <summary>
    /// CatConnectionListenerGroup targets to provide
    /// an independently and dynamically changed connection 
    /// listener list for each ConnectionProxy.
    ///
    /// </summary>
    internal sealed class CatConnectionListenerGroup
    {
        public void Add(ISICoreConnectionListener listener)
        {
            listeners_.Add(listener);
        }

        public void Remove(ISICoreConnectionListener listener)
        {
            // Duplicates are allowed, and this removes only the first matching entry.
            listeners_.Remove(listener);
        }

        public ISICoreConnectionListener[] ConnectionListeners
        {
            get
            {
                int count = listeners_.Count;
                ISICoreConnectionListener[] snapshot = new ISICoreConnectionListener[count];
                // A listener added or removed after this copy does not appear in the returned
                // array.
                listeners_.CopyTo(0, snapshot, 0, count);

                return snapshot;

            }

        }

        public void RemoveAllElements()
        {
            listeners_.Clear();
        }

        private ArrayList listeners_ = new ArrayList();

    }

}
