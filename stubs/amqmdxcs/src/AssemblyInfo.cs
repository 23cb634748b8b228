// Stand-in for the outside queue-manager client library's assembly amqmdxcs. The callers only load it by
// name (IBM.XMS.Client.WMQ's WmqConnectionFactory loads it before any queue-manager call) and use
// nothing in it; everything they call is in the stand-in amqmdnet.
using System.Reflection;

[assembly: AssemblyDescription("Stand-in for the queue-manager client library assembly amqmdxcs (empty)")]
