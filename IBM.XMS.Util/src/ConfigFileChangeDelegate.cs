namespace IBM.XMS.Util
{
    /// <summary> A delegate(function pointer) that takes no parameters and
    /// returns no value.  This is the function profile of the 
    /// callback function specified at <see cref="PollingFileMonitor.FileChangeCallback"/> 
    /// 
    /// </summary>
    ///
    /// <remarks>
    /// This is the function prototype of the callback function called
    /// when change is detected in the file being monitored.The callback function
    /// can be used to detect any changes in the file being monitored, and re-configure
    /// trace settings etc as necessary.
    /// </remarks>
    /// 
    public delegate void ConfigFileChangeDelegate();
}
