using System;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Names the trace group of an assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class XmsTraceGroupAttribute : Attribute
    {
        private readonly string group_;

        public XmsTraceGroupAttribute(string group)
        {
            group_ = group;
        }

        public string Group
        {
            get { return group_; }
        }
    }
}
