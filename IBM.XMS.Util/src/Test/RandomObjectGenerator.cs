/*
 * Builds random test values from a caller-supplied Random: booleans, short letter strings, small
 * IP addresses, endpoints and port numbers. Port numbers are checked against a static ring of the
 * last eight ports handed out and redrawn until none of them match, so this state is shared by
 * every caller.
 */
using System;
using System.Text;
using System.Net;

namespace IBM.XMS.Util.Test
{
	/// <summary>
	/// A class for generating random objects
	/// </summary>
	public class RandomObjectGenerator
	{
    private static readonly char[] chars = new char[52] {
          'A','B','C','D','E','F','G','H','I','J','K','L','M',
          'N','O','P','Q','R','S','T','U','V','W','X','Y','Z',
          'a','b','c','d','e','f','g','h','i','j','k','l','m',
          'n','o','p','q','r','s','t','u','v','w','x','y','z'};
    /// <summary>
    /// Size of the ring of recent ports kept in previousPorts.
    /// </summary>
    static int MAX_PORT_MEMORY = 8;
    static int[] previousPorts = new int[MAX_PORT_MEMORY];
    /// <summary>
    /// Next slot in previousPorts to overwrite; it wraps modulo MAX_PORT_MEMORY.
    /// </summary>
    static int currentPortPosition = 0;
    static int MAX_LENGTH = 30;
    static int MIN_LENGTH = 1;

		/// <summary>
		/// The private constructor prevents instances; all members are static.
		/// </summary>
		private RandomObjectGenerator()
    {}

    public static bool RandomBoolean(System.Random rand)
    {
      return rand.Next(2) > 0;
    }

    public static String RandomString(System.Random rand)
    {
      // Next excludes its upper bound, so the length is 1 + 0..28, giving 1 to 29 characters.
      int length = MIN_LENGTH + rand.Next(MAX_LENGTH - MIN_LENGTH);
      StringBuilder builder = new StringBuilder();

      for(int i = 0; i<length; i++)
      {
        builder.Append(chars[rand.Next(chars.Length)]);
      }
      return builder.ToString();
    }

    public static System.Net.IPAddress RandomIPAddress(System.Random rand)
    {
      // The address is built from a number in 0..999.
      return new System.Net.IPAddress(rand.Next(1000));
    }

    public static int RandomPortNumber(System.Random rand)
    {
      // Make sure the port is unique in case it is used as a server port
      bool oldPort = true;
      int port = 0;
      while(oldPort)
      {
        oldPort = false;
        // Random number in the range 1024 <= x < 32767
        port = 1024 + rand.Next(31743);
        // Check if in recent list
        foreach(int oldValue in previousPorts)
        {
          if (oldValue == port)
          {
            oldPort = true;
          }
        }
      }
      // Records the port in the ring, overwriting the oldest entry once eight have been stored.
      previousPorts[currentPortPosition] = port;
      currentPortPosition = (currentPortPosition + 1) % MAX_PORT_MEMORY;

      return port;
    }

    public static EndPoint RandomEndPoint(System.Random rand)
    {
      // The port comes straight from Next(1000), not from RandomPortNumber, so it is never
      // recorded in previousPorts.
      return new IPEndPoint(RandomIPAddress(rand), rand.Next(1000));
    }
	}
}
