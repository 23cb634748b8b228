/*
 * Persistence codes; NonPersistent is zero, so the default is NonPersistent, not Unknown.
 */
namespace IBM.XMS.WMQ {
    enum WmqPersistenceType {
        Unknown = -3,
        None = -2,
        NonPersistent = 0,
        Persistent = 1,
        AS_Q_DEF = 2
    }
}
