/*
 * Session states; Started is zero, so an unassigned field reads Started.
 */
namespace IBM.XMS.WMQ {
    enum WmqSessionState {
        Started, Stopped, Closed
    }
}
