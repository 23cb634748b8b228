namespace IBM.XMS.WMQ {
    /// <summary>
    /// Lifecycle of asynchronous delivery, where Closed is the terminal state.
    /// The session sets Started; the dispatcher loop reads the same state as Running.
    /// </summary>
    enum WmqAsyncState {
        Started, Stopped, Closed, Running = Started
    }
}
