namespace IBM.XMS.Impl
{
	/// <summary>
	/// Default priority and time to live of a message; a destination property equal to one of
	/// them is left out of the destination's encoded form.
	/// </summary>
	internal sealed class MessageDefaults
	{
		internal const int DefaultPriority = 4;

		/// <summary>Zero: the message never expires.</summary>
		internal const long DefaultTimeToLive = 0;

		private MessageDefaults()
		{
		}
	}
}
