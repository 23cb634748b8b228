/*
 * Translates between CCSID numbers (the Mq side) and .NET code page numbers, using two static
 * lookup tables that the static constructor fills once. GetMqCcsid reads CS_TO_MQ and
 * GetDotnetCodepage reads MQ_TO_CS, and each returns its input unchanged when no entry exists.
 * GetDotnetEncoding builds on GetDotnetCodepage to obtain a System.Text.Encoding. The two tables
 * are not exact inverses, so a value taken across and back can end up different from where it
 * started.
 */
using System;
using System.Text;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// Internal use only.
    /// </summary>
    internal sealed class WmqCcsid
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqCcsid), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");

        #region CCSID translation table
        /// <summary>
        /// Keyed by CCSID with the .NET code page as value; entries are boxed ints that the lookups
        /// cast back to Int32.
        /// </summary>
        private static System.Collections.Hashtable MQ_TO_CS;
        /// <summary>
        /// Reverse table keyed by .NET code page. Where several CCSIDs share one code page, it
        /// holds only one of them: 954, 5050 and 33722 all map to 51932, but 51932 maps back only
        /// to 954.
        /// </summary>
        private static System.Collections.Hashtable CS_TO_MQ;

        static WmqCcsid()
        {
            MQ_TO_CS = new System.Collections.Hashtable(40);
            CS_TO_MQ = new System.Collections.Hashtable(40);

            // Unicode.
            MQ_TO_CS[0] = 65001;
            // Code page 0 has its own reverse entry, so GetMqCcsid(0) gives 1208, while CCSID 0
            // goes forward to 65001, which also comes back as 1208.
            CS_TO_MQ[0] = 1208;

            MQ_TO_CS[1208] = 65001;
            CS_TO_MQ[65001] = 1208;

            // 819 = CCSID for character set encoding as described in ISO 8859-1.
            MQ_TO_CS[819] = 28591;
            CS_TO_MQ[28591] = 819;

            // ISO 8859-2, -3, -5 to -9, -13 and -15.
            MQ_TO_CS[912] = 28592;
            MQ_TO_CS[913] = 28593;
            MQ_TO_CS[915] = 28595;
            MQ_TO_CS[1089] = 28596;
            MQ_TO_CS[813] = 28597;
            MQ_TO_CS[916] = 28598;
            MQ_TO_CS[920] = 28599;
            MQ_TO_CS[921] = 28603;
            MQ_TO_CS[923] = 28605;
            CS_TO_MQ[28592] = 912;
            CS_TO_MQ[28593] = 913;
            CS_TO_MQ[28595] = 915;
            CS_TO_MQ[28596] = 1089;
            CS_TO_MQ[28597] = 813;
            CS_TO_MQ[28598] = 916;
            CS_TO_MQ[28599] = 920;
            CS_TO_MQ[28603] = 921;
            CS_TO_MQ[28605] = 923;

            // UCS-2, UTF-16 & UTF-32.
            MQ_TO_CS[1200] = 1200;
            MQ_TO_CS[1201] = 1201;
            // 1202 goes forward to 1200, but 1200 comes back as 1200, so a round trip that starts
            // from CCSID 1202 ends at 1200.
            MQ_TO_CS[1202] = 1200;
            MQ_TO_CS[1232] = 12001;
            MQ_TO_CS[1234] = 12000;
            CS_TO_MQ[1200] = 1200;
            CS_TO_MQ[1201] = 1201;
            CS_TO_MQ[12001] = 1232;
            CS_TO_MQ[12000] = 1234;

            // EBCDIC
            MQ_TO_CS[37] = 37;
            CS_TO_MQ[37] = 37;

            MQ_TO_CS[500] = 500;
            CS_TO_MQ[500] = 500;

            MQ_TO_CS[273] = 20273;
            MQ_TO_CS[277] = 20277;
            MQ_TO_CS[278] = 20278;
            MQ_TO_CS[280] = 20280;
            MQ_TO_CS[284] = 20284;
            MQ_TO_CS[285] = 20285;
            MQ_TO_CS[290] = 20290;
            MQ_TO_CS[297] = 20297;
            MQ_TO_CS[420] = 20420;
            MQ_TO_CS[423] = 20423;
            MQ_TO_CS[424] = 20424;
            MQ_TO_CS[838] = 20838;
            MQ_TO_CS[871] = 20871;
            MQ_TO_CS[880] = 20880;
            MQ_TO_CS[905] = 20905;
            MQ_TO_CS[1025] = 21025;
            CS_TO_MQ[20273] = 273;
            CS_TO_MQ[20277] = 277;
            CS_TO_MQ[20278] = 278;
            CS_TO_MQ[20280] = 280;
            CS_TO_MQ[20284] = 284;
            CS_TO_MQ[20285] = 285;
            CS_TO_MQ[20290] = 290;
            CS_TO_MQ[20297] = 297;
            CS_TO_MQ[20420] = 420;
            CS_TO_MQ[20423] = 423;
            CS_TO_MQ[20424] = 424;
            CS_TO_MQ[20838] = 838;
            CS_TO_MQ[20871] = 871;
            CS_TO_MQ[20880] = 880;
            CS_TO_MQ[20905] = 905;
            CS_TO_MQ[21025] = 1025;

            // Japanese.
            MQ_TO_CS[954] = 51932;
            MQ_TO_CS[5050] = 51932;
            MQ_TO_CS[33722] = 51932;

            MQ_TO_CS[932] = 932;
            // 943 has no reverse entry: it maps forward to 932, and 932 maps back to 932.
            MQ_TO_CS[943] = 932;
            MQ_TO_CS[2022] = 50220;

            CS_TO_MQ[51932] = 954;
            CS_TO_MQ[932] = 932;
            CS_TO_MQ[50220] = 2022;

            // Simplified Chinese
            MQ_TO_CS[1381] = 54936;
            MQ_TO_CS[1383] = 54936;
            MQ_TO_CS[1386] = 54936;
            // All four CCSIDs here share one code page, and the reverse table below picks 1383 for
            // it.
            MQ_TO_CS[5488] = 54936;

            CS_TO_MQ[54936] = 1383;

            // Traditional Chinese and Korean
            MQ_TO_CS[950] = 950;
            MQ_TO_CS[970] = 51949;
            MQ_TO_CS[5601] = 949;

            // Cyrillic
            MQ_TO_CS[878] = 20866;
            CS_TO_MQ[950] = 950;
            CS_TO_MQ[51949] = 970;
            CS_TO_MQ[949] = 5601;
            CS_TO_MQ[20866] = 878;

            // PC and Windows code pages
            MQ_TO_CS[437] = 437;
            MQ_TO_CS[850] = 850;
            MQ_TO_CS[1250] = 1250;
            // 5348 maps to 1252 and back again, but a CCSID of 1252 has no forward entry, so
            // GetDotnetCodepage passes it through unchanged as 1252.
            MQ_TO_CS[5348] = 1252;
            CS_TO_MQ[437] = 437;
            CS_TO_MQ[850] = 850;
            CS_TO_MQ[1250] = 1250;
            CS_TO_MQ[1252] = 5348;
            #endregion CCSID translation table
        }

        /// <summary>
        /// Reads CodePage from the encoding, so a null encoding throws before any lookup.
        /// </summary>
        internal static Int32 GetMqCcsid(Encoding dotnetEncoding)
        {
            return GetMqCcsid(dotnetEncoding.CodePage);
        }

        internal static Int32 GetMqCcsid(Int32 dotnetCodepage)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetMqCcsid()");
            Int32 ccsid;
            // A miss is not an error: the code page number itself is returned as the CCSID. For
            // example, 65001 gives 1208 from the table, while an unlisted value comes back as it
            // went in.
            if (CS_TO_MQ.Contains(dotnetCodepage))
            {
                ccsid = (Int32)CS_TO_MQ[dotnetCodepage];
            }
            else
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "GetMqCcsid() : Assuming same as dotnetCodepage");
                ccsid = dotnetCodepage;
            }
            if (tc.DebugEnabled) Tr.Debug(tc, "GetMqCcsid() : dotnetCodepage = " + dotnetCodepage + ", mqCcsid = " + ccsid);
            if (tc.EntryEnabled) Tr.Exit(tc, "GetMqCcsid()");
            return ccsid;
        }

        internal static Int32 GetDotnetCodepage(Int32 mqCcsid)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetDotnetCodepage()");
            Int32 dotnetCodepage;
            // The same fallback runs in this direction: 1208 gives 65001, and an unlisted CCSID is
            // returned as the code page.
            if (MQ_TO_CS.Contains(mqCcsid))
            {
                dotnetCodepage = (Int32)MQ_TO_CS[mqCcsid];
            }
            else
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "GetDotnetCodepage() : Assuming same as mqCcsid");
                dotnetCodepage = mqCcsid;
            }
            if (tc.DebugEnabled) Tr.Debug(tc, "GetDotnetCodepage() : mqCcsid = " + mqCcsid + ", dotnetCodepage = " + dotnetCodepage);
            if (tc.EntryEnabled) Tr.Exit(tc, "GetDotnetCodepage()");
            return dotnetCodepage;
        }

        internal static Encoding GetDotnetEncoding(Int32 mqCcsid)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetDotnetEncoding()");

            Encoding encoding = null;
            try
            {
                // Encoding.GetEncoding throws for a code page the runtime does not support,
                // including an unmapped CCSID that was passed through. The exception is traced and
                // rethrown, so callers get an exception rather than a null.
                encoding = Encoding.GetEncoding(GetDotnetCodepage(mqCcsid));
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                throw e;
            }

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetDotnetEncoding() : .NET EncodingName = " + encoding.EncodingName);
                Tr.Debug(tc, "GetDotnetEncoding() : .NET CodePage     = " + encoding.CodePage);
                Tr.Debug(tc, "GetDotnetEncoding() : .NET BodyName     = " + encoding.BodyName);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetDotnetEncoding()");
            return encoding;
        }
    }
}
