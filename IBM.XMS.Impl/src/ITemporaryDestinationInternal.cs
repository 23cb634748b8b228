namespace IBM.XMS.Impl
{
	/// <summary>
	/// Implemented by the temporary queue and topic, so the connection can delete every temporary
	/// destination it still tracks when it closes.
	/// </summary>
	internal interface ITemporaryDestinationInternal
	{
		/// <summary>
		/// Deletes the temporary destination through the session that created it.
		/// </summary>
		void Delete();
	}
}
