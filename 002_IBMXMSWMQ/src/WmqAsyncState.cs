namespace IBM.XMS.WMQ {
    /// <summary>
    /// Lifecycle of asynchronous delivery, where Closed is the terminal state.
    /// </summary>
    enum WmqAsyncState {
        Started, Stopped, Closed
    }
}
