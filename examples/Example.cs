/*
 * Connects in bindings mode through the WMQ factory and opens a non-transacted, auto-acknowledged
 * session with a producer and a consumer on one queue. It starts the connection, sends three
 * messages, then receives until a one-second wait returns null, printing each message by kind. The
 * connection is closed in finally.
 */
using System;
using IBM.XMS;

/// <summary>
/// Sends a text, a bytes and a map message to a queue, receives them back and prints them.
/// Usage: example [queue-manager] [queue]   (defaults QM1 and Q1)
/// </summary>
class Example
{
  static int Main(string[] args)
  {
    string qmName = args.Length > 0 ? args[0] : "QM1";
    string queueName = args.Length > 1 ? args[1] : "Q1";

    XMSFactoryFactory factoryFactory = XMSFactoryFactory.GetInstance(XMSC.CT_WMQ);
    IConnectionFactory cf = factoryFactory.CreateConnectionFactory();
    cf.SetStringProperty(XMSC.WMQ_QUEUE_MANAGER, qmName);
    cf.SetIntProperty(XMSC.WMQ_CONNECTION_MODE, XMSC.WMQ_CM_BINDINGS);

    // Created outside the try, so a failed connect leaves nothing to close.
    IConnection connection = cf.CreateConnection();
    try
    {
      ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
      IDestination queue = session.CreateQueue(queueName);
      IMessageProducer producer = session.CreateProducer(queue);
      IMessageConsumer consumer = session.CreateConsumer(queue);
      connection.Start();

      producer.Send(session.CreateTextMessage("Hello from the example"));
      IBytesMessage bytes = session.CreateBytesMessage();
      bytes.WriteBytes(new byte[] { 1, 2, 3 });
      producer.Send(bytes);
      IMapMessage map = session.CreateMapMessage();
      map.SetString("city", "London");
      map.SetInt("count", 3);
      producer.Send(map);

      IMessage message;
      // The loop stops at the first null, which is when nothing arrives within the 1000 ms wait.
      // It therefore prints whatever is on the queue, whether that is more or fewer than the three
      // sent.
      while ((message = consumer.Receive(1000)) != null)
      {
        // A message of none of the three kinds is skipped without output.
        if (message is ITextMessage)
          Console.WriteLine("text:  " + ((ITextMessage)message).Text);
        else if (message is IBytesMessage)
        {
          IBytesMessage b = (IBytesMessage)message;
          // The buffer is sized from BodyLength, so one ReadBytes call takes the whole body. For
          // the message sent above that is 3 bytes, printed as 01-02-03.
          byte[] body = new byte[b.BodyLength];
          b.ReadBytes(body);
          Console.WriteLine("bytes: " + BitConverter.ToString(body));
        }
        else if (message is IMapMessage)
        {
          IMapMessage m = (IMapMessage)message;
          Console.WriteLine("map:   city=" + m.GetString("city") + " count=" + m.GetInt("count"));
        }
      }
    }
    finally
    {
      connection.Close();
    }
    // Reached only if no exception escapes; otherwise the exception propagates after Close.
    return 0;
  }
}
