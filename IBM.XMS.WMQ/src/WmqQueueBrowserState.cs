/*
 * Queue browser states; Started is zero, so it is the default value.
 */
namespace IBM.XMS.WMQ {
    enum WmqQueueBrowserState {
        Started, Disconnected, Closed
    }
}
