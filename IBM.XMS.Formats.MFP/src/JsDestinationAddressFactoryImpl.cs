/*
 * Builds destination addresses as JsDestinationAddressImpl objects. Ordinary names pass through
 * after a null check, with the given local-only flag, engine id and bus name. System destinations
 * get a generated name: "_P", an optional caller prefix, "_", then the engine id as text.
 */
using System;
using System.Text;
using IBM.XMS.Core;
using IBM.XMS.Util;

using MfpTr = IBM.XMS.Util.Tr;

namespace IBM.XMS.Formats.MFP
{
    /// <summary>
    /// Factory for creating JsDestinationAddress objects.
    /// </summary>
    sealed internal class JsDestinationAddressFactoryImpl : JsDestinationAddressFactory
    {
        private static readonly TraceComponent tc = MfpTr.Register(typeof(JsDestinationAddressFactoryImpl), MFPTraceConstants.MSG_GROUP, MFPTraceConstants.MSG_BUNDLE);

        const String SYSTEM_PREFIX = "_P";
        const String SYSTEM_SEPARATOR = "_";
        /// <summary>
        /// Capacity hint for the builder: 2 for "_P" plus 1 for "_" plus the string length of an
        /// SIBUuid8, computed once from a fresh instance.
        /// </summary>
        static readonly int SYSTEM_LENGTH =
            SYSTEM_PREFIX.Length + SYSTEM_SEPARATOR.Length + new SIBUuid8().StringLength;

        public override ISIDestinationAddress CreateSIDestinationAddress(String destinationName, bool localOnly)
        {

            if (destinationName == null) throw new ArgumentNullException("destinationName");

            return new JsDestinationAddressImpl(destinationName, localOnly, null, null);
        }

        /// <summary>
        /// Unlike the localOnly overload, this one always sets localOnly to false and leaves meId
        /// null.
        /// </summary>
        public override ISIDestinationAddress CreateSIDestinationAddress(String destinationName, String busName)
        {

            if (destinationName == null) throw new ArgumentNullException("destinationName");

            return new JsDestinationAddressImpl(destinationName, false, null, busName);
        }

        public override IJsDestinationAddress CreateJsDestinationAddress(String destinationName, bool localOnly, SIBUuid8 meId)
        {

            if (destinationName == null) throw new ArgumentNullException("destinationName");

            return new JsDestinationAddressImpl(destinationName, localOnly, meId, null);
        }

        public override IJsDestinationAddress CreateJsDestinationAddress(String destinationName, bool localOnly, SIBUuid8 meId, String busName)
        {

            if (destinationName == null) throw new ArgumentNullException("destinationName");

            return new JsDestinationAddressImpl(destinationName, localOnly, meId, busName);
        }

        public override IJsDestinationAddress CreateJsSystemDestinationAddress(String prefix, SIBUuid8 meId)
        {

            if (meId == null) throw new ArgumentNullException("meId");

            // A null bus name leaves meId as the only source of the name's tail, hence the
            // stricter null check here.
            return CreateJsSystemDestinationAddress(prefix, meId, null);
        }

        public override IJsDestinationAddress CreateJsSystemDestinationAddress(String prefix, SIBUuid8 meId, String busName)
        {

            // Only both null is refused. With meId null the name ends in SIBUuid8.ZeroString and
            // busName identifies the bus.
            if ((meId == null) && (busName == null)) throw new ArgumentNullException("busName and meId");

            int length = SYSTEM_LENGTH;
            if (prefix != null)
            {
                length += prefix.Length;
            }

            // Example: prefix "TEMP" and an engine id whose ToString is {id} give "_PTEMP_{id}"; a
            // null prefix gives "_P_{id}".
            StringBuilder sb = new StringBuilder(length);
            sb.Append(SYSTEM_PREFIX);
            if (prefix != null)
            {
                sb.Append(prefix);
            }
            sb.Append(SYSTEM_SEPARATOR);
            if (meId != null)
            {
                sb.Append(meId.ToString());
            }
            else
            {
                sb.Append(SIBUuid8.ZeroString);
            }

            // The engine id goes into the name only; the address itself carries a null ME and
            // localOnly false.
            return new JsDestinationAddressImpl(sb.ToString(), false, null, busName);
        }
    }
}
