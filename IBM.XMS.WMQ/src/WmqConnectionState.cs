/*
 * Connection lifecycle states; Stopped is zero, so it is the default value.
 */
namespace IBM.XMS.WMQ
{
    public enum WmqConnectionState
    {
        Stopped,
        Started,
        Closed
    }
}
