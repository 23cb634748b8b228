// Stand-in for the outside queue-manager client library (amqmdnet): programmable command format
// messages, the requests and replies of the command server (see QueueManagerAsync.cs). Layout, in the
// message's integer encoding: type (1 request, 2 response), command, parameter count, then each
// parameter as id, kind (0 integer, 1 string, 2 string list) and value.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using IBM.WMQ;

namespace IBM.WMQ.PCF
{
    public class PCFMessage
    {
        private const int Request = 1;
        private const int Response = 2;

        private readonly List<KeyValuePair<int, object>> parameters = new List<KeyValuePair<int, object>>();
        private int type = Request;

        public PCFMessage(int command)
        {
            Command = command;
        }

        /// <summary>Reads a PCF message from the message's data at its position.</summary>
        public PCFMessage(MQMessage message)
        {
            // The real PCF layout starts with an MQCFH header that also carries structure length,
            // version, message sequence number, control, completion code and reason. This stub
            // reads only type, command and parameter count, so none of those header fields can be
            // read or set.
            type = message.ReadInt();
            Command = message.ReadInt();
            int count = message.ReadInt();
            for (int i = 0; i < count; i++)
            {
                int id = message.ReadInt();
                int kind = message.ReadInt();
                if (kind == 0)
                {
                    parameters.Add(new KeyValuePair<int, object>(id, message.ReadInt()));
                }
                else if (kind == 1)
                {
                    parameters.Add(new KeyValuePair<int, object>(id, ReadText(message)));
                }
                else
                {
                    int n = message.ReadInt();
                    string[] list = new string[n];
                    for (int j = 0; j < n; j++) list[j] = ReadText(message);
                    parameters.Add(new KeyValuePair<int, object>(id, list));
                }
            }
        }

        internal int Command { get; private set; }

        private static string ReadText(MQMessage m)
        {
            int len = m.ReadInt();
            return Encoding.UTF8.GetString(m.ReadBytes(len));
        }

        private static void WriteText(MQMessage m, string s)
        {
            // Strings are written as a byte count followed by UTF-8 bytes. Real PCF string
            // parameters are MQCFST or MQCFSL structures that carry their own structure length and
            // coded character set id.
            byte[] b = Encoding.UTF8.GetBytes(s ?? "");
            m.WriteInt(b.Length);
            m.Write(b);
        }

        internal void MarkAsResponse()
        {
            type = Response;
        }

        public void AddParameter(int parameter, string value)
        {
            parameters.Add(new KeyValuePair<int, object>(parameter, value));
        }

        public void AddParameter(int parameter, int value)
        {
            parameters.Add(new KeyValuePair<int, object>(parameter, value));
        }

        internal void AddParameter(int parameter, string[] values)
        {
            parameters.Add(new KeyValuePair<int, object>(parameter, values));
        }

        public int GetParameterCount()
        {
            return parameters.Count;
        }

        public string[] GetStringListParameterValue(int parameter)
        {
            foreach (KeyValuePair<int, object> p in parameters)
            {
                if (p.Key == parameter && p.Value is string[]) return (string[])p.Value;
            }
            throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_UNEXPECTED_ERROR);
        }

        internal string GetStringParameterValue(int parameter)
        {
            foreach (KeyValuePair<int, object> p in parameters)
            {
                if (p.Key == parameter && p.Value is string) return (string)p.Value;
            }
            return null;
        }

        internal int GetIntParameterValue(int parameter, int defaultValue)
        {
            foreach (KeyValuePair<int, object> p in parameters)
            {
                if (p.Key == parameter && p.Value is int) return (int)p.Value;
            }
            return defaultValue;
        }

        /// <summary>Writes the command into the message and marks it as a command request.</summary>
        public void Write(MQMessage message)
        {
            message.Format = MQC.MQFMT_ADMIN;
            message.MessageType = MQC.MQMT_REQUEST;
            message.WriteInt(type);
            message.WriteInt(Command);
            message.WriteInt(parameters.Count);
            foreach (KeyValuePair<int, object> p in parameters)
            {
                message.WriteInt(p.Key);
                if (p.Value is int)
                {
                    message.WriteInt(0);
                    message.WriteInt((int)p.Value);
                }
                else if (p.Value is string)
                {
                    message.WriteInt(1);
                    WriteText(message, (string)p.Value);
                }
                else
                {
                    string[] list = (string[])p.Value;
                    message.WriteInt(2);
                    message.WriteInt(list.Length);
                    foreach (string s in list) WriteText(message, s);
                }
            }
        }

        internal static PCFMessage FromBytes(byte[] data)
        {
            MQMessage m = new MQMessage();
            m.SetData(data);
            return new PCFMessage(m);
        }

        internal byte[] ToBytes()
        {
            MQMessage m = new MQMessage();
            Write(m);
            return m.GetData();
        }
    }
}

namespace amqmdnet
{
    // The namespace exists because a caller imports it (using amqmdnet;); it uses nothing from it.
    internal static class NamespaceMarker
    {
    }
}
