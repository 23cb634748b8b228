/*
 * Decodes destination addresses and selection criteria from a received buffer. Each text or UUID
 * field is a two-byte length followed by that many bytes, and ReadBytes checks the length before
 * reading. Reads consume the buffer in place, so the fields must be read in exactly this order.
 */
using System;

using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms
{
	class CommsUtils
	{
		// SIB0048a
		private static readonly TraceComponent tc = Tr.Register(typeof(CommsUtils), "XmsSibComms", "IBM.XMS.NLS.CWSICMessages");

		/// <summary>
		/// Reads UUID, destination name and bus name in that order. A zero UUID length leaves the
		/// UUID null, and the method returns null only when all three are null; otherwise it builds
		/// the address through the factory.
		/// </summary>
		public static ISIDestinationAddress GetSIDestinationAddress(
			IByteBuffer data)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "getSIDestinationAddress", data);

			// One CommsString is reused; each SetBytes replaces its content before String is read.
			CommsString commString = new CommsString();

			Int16 uuidLength = data.ReadShort();
			if(tc.DebugEnabled) Tr.Debug(tc, "Uuid length:", ""+uuidLength);
			SIBUuid8 uuid = null;
			if (uuidLength != 0)
			{
				byte[] uuidBytes = ReadBytes(data, uuidLength);
				uuid = new SIBUuid8(uuidBytes);
				if(tc.DebugEnabled) Tr.Debug(tc, "Uuid:", uuid);
			}
			else
			{
				if(tc.DebugEnabled) Tr.Debug(tc, "Uuid was null");
			}

			Int16 destinationNameLength = data.ReadShort();
			byte[] destinationNameBytes = ReadBytes(data, destinationNameLength);
			commString.SetBytes(destinationNameBytes);
			String destinationName = commString.String;
			if(tc.DebugEnabled) Tr.Debug(tc, "Destination name:", destinationName);

			Int16 busNameLength = data.ReadShort();
			byte[] busNameBytes = ReadBytes(data, busNameLength);
			commString.SetBytes(busNameBytes);
			String busName = commString.String;
			if(tc.DebugEnabled) Tr.Debug(tc, "Bus name:", busName);

			ISIDestinationAddress destination = null;

			if (uuid == null && destinationName == null && busName == null)
			{
				//If we have received nulls for all of them then return null
				if (tc.DebugEnabled) Tr.Debug(tc, "Both UUID and destination name were null");
			}
			else
			{
				destination = ((JsDestinationAddressFactory) SIDestinationAddressFactory.Instance).CreateJsDestinationAddress(destinationName, false, uuid, busName);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "getSIDestinationAddress", destination);
			return destination;
		}

		/// <summary>
		/// Reads a short cast to SelectorDomain, then the discriminator, then the selector, and
		/// always returns a criteria object from the factory.
		/// </summary>
		public static ISelectionCriteria GetSelectionCriteria(
			IByteBuffer data)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "getSelectionCriteria", data);

			CommsString commString = new CommsString();

			SelectorDomain domain =
				(SelectorDomain) data.ReadShort();

			if (tc.DebugEnabled)
				Tr.Debug(tc, "Selector domain", domain);

			Int16 discriminatorLength = data.ReadShort();
			byte[] discriminatorBytes = ReadBytes(data, discriminatorLength);
			commString.SetBytes(discriminatorBytes);
			String discriminator = commString.String;
			if (tc.DebugEnabled)
				Tr.Debug(tc, "Discriminator:", discriminator);

			Int16 selectorLength = data.ReadShort();
			byte[] selectorBytes = ReadBytes(data, selectorLength);
			commString.SetBytes(selectorBytes);
			String selector = commString.String;
			if (tc.DebugEnabled)
				Tr.Debug(tc, "Selector:", selector);

			ISelectionCriteria criteria = SelectionCriteriaFactory.Instance.CreateSelectionCriteria(discriminator, selector, domain);

			if (tc.EntryEnabled)
				Tr.Exit(tc, "getSelectionCriteria", criteria);
			return criteria;
		}

		private static byte[] ReadBytes(IByteBuffer data, Int16 length)
		{
			// Example: a length of 10 with 6 bytes left, or any negative length, throws before
			// allocating; a length of 0 gives an empty array.
			if (length < 0 || length > data.NumberRemaining)
				throw new ArgumentException("Invalid field length: " + length);

			byte[] bytes = new byte[length];
			data.Read(bytes);
			return bytes;
		}
	}
}
