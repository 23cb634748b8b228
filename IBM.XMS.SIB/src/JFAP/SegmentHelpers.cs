/*
 * Classifies JFAP segment types: SegmentToLayout picks the transmission layout for a type,
 * IsReserved marks the nine control types, and IsKnown rejects values outside the enum.
 */
using System;
using IBM.XMS.SIB.JFAP;

namespace IBM.XMS.SIB.JFAP
{
	sealed class SegmentHelpers
	{
		public TransmissionLayout SegmentToLayout(JFAPSegmentType segment)
		{
			switch (segment)
			{
				case JFAPSegmentType.Unknown:
					return TransmissionLayout.Unknown;

				case JFAPSegmentType.HeartBeatRequest:
				case JFAPSegmentType.HeartBeatResponse:
				case JFAPSegmentType.PhysicalClose:
					return TransmissionLayout.PrimaryOnly;

				case JFAPSegmentType.SegmentStart:
					return TransmissionLayout.SegmentStart;

				case JFAPSegmentType.SegmentMiddle:
					return TransmissionLayout.SegmentMiddle;

				case JFAPSegmentType.SegmentEnd:
					return TransmissionLayout.SegmentEnd;

				// Everything else is a conversation.
				default:
					// This also covers LogicalClose, Ping and PingResponse, which IsReserved still
					// treats as reserved.
					return TransmissionLayout.Conversation;
			}
		}
		public static bool IsReserved(JFAPSegmentType seg)
		{
			switch (seg)
			{
				case JFAPSegmentType.HeartBeatRequest:
				case JFAPSegmentType.HeartBeatResponse:
				case JFAPSegmentType.SegmentStart:
				case JFAPSegmentType.SegmentMiddle:
				case JFAPSegmentType.SegmentEnd:
				case JFAPSegmentType.LogicalClose:
				case JFAPSegmentType.PhysicalClose:
				case JFAPSegmentType.Ping:
				case JFAPSegmentType.PingResponse:
					{
						return true;
					}
			}

			return false;
		}

		public static bool IsKnown(JFAPSegmentType seg)
		{
			// A byte cast to JFAPSegmentType that names no member fails Enum.IsDefined, and
			// Unknown is excluded explicitly, so both give false.
			return Enum.IsDefined(typeof(JFAPSegmentType), seg) && seg != JFAPSegmentType.Unknown;
		}
	}
}
