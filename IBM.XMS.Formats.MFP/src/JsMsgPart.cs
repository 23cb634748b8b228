/*
 * Wraps one JMFNativePart and reads or writes its fields by integer accessor, with typed variants
 * for int, long, bool, choice variants and nested parts. Getters first ask IsPresent and return a
 * default (null, 0, 0L or false) for an absent field. Most methods catch JMFException, report it
 * to FFDCFilter with a probe id and their arguments, then return the same default or, for setters,
 * return quietly. SetFieldEx and GetFieldEx catch nothing, so their failures reach the caller. A
 * part must be passed to the constructor before any field call: with the parameterless constructor
 * jmfPart_ stays null and every call throws NullReferenceException.
 */
using System;

using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.Schema;

namespace IBM.XMS.Formats.MFP
{
    // -----------------------------------------------------------------------------
    /** A message consists of a set of JsMsgPart's which contain fields.
    * 
    * Each header field is actually stored in a JsMessagePart. A message
    * will create multiple JsMessageParts {Jmf|Sibus}{Control|Security|Routing
    * |Reliability|Data} to store the various fields of the message.
    *
    * Each JsMessagePart will be a top level RMM (Root Message Model).  
    *
    * This class is generic.
    * Two types of methods are provided for setting/getting fields...
    *
    * 1) getField()/setField()
    * -----------------
    * These methods are completely generic. 
    *
    * 2) getXXXField()/setXXXField() (where XXX is a type)
    * -------------------------------
    * These methods are specialised for particular types. They are technically 
    * redundant (ie. if we wanted, we could always use the generic methods) but are 
    * provided for convenience.
    */
    class JsMsgPart
    {

        // -------------------------------------------------------------------------
        // FFDC

        /// <summary>
        /// Source of tracing
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(JsMsgPart), 
                                                   "XmsFormats", 
                                                   "IBM.XMS.NLS.CWSIFMessages");


        // -------------------------------------------------------------------------
        /** Where the message data is actually stored */
        protected internal JMFNativePart jmfPart_ = null;


        // -------------------------------------------------------------------------
        /** Constructor for JsMsgPart objects without an underlying part. */
        internal JsMsgPart()
        {
        }

        /// <summary>
        /// Constructor which is used when we want to create a JsPart upon a 
        /// JMFNativePart
        /// </summary>
        /// <param name="part">the JMFNativePart we implement</param>
        internal JsMsgPart(JMFNativePart part)
        {
            // Only the reference is stored, so writes through this wrapper land in the given
            // native part itself.
            jmfPart_ = part;
        }


        /// <summary>
        /// No catch here, unlike SetField, so a JMFException from SetValue propagates to the
        /// caller.
        /// </summary>
        internal void SetFieldEx(int accessor, object value)
        {
            jmfPart_.SetValue(accessor, value);
        }

        internal Object GetFieldEx(int accessor)
        {
            Object value = null;
            // Checking presence first makes an absent field come back as null instead of calling
            // GetValue on it; any exception from either call still propagates.
            if (jmfPart_.IsPresent(accessor))
            {
                value = jmfPart_.GetValue(accessor);
            }

            return value;
        }


        // -------------------------------------------------------------------
        // GENERIC FIELD METHODS
        // -------------------------------------------------------------------
        internal void SetField(int accessor, Object value)
        {
            try
            {
                // If SetValue throws JMFException the value is simply not stored; the caller sees
                // a normal return and only the FFDC record shows the failure.
                jmfPart_.SetValue(accessor, value);
            }
            catch (JMFException e)
            {
                // The probe id names this call site in the FFDC record; the accessor and value are
                // attached for diagnosis.
                FFDCFilter.ProcessException(e,
                                            "IBM.XMS.Formats.MFP.JsMsgPart.SetField",
                                            "XMS_MFP_32",
                                            this,
                                            new Object[] { accessor, value });

                return;
                            }

            return;
        }

        internal Object GetField(int accessor)
        {
            Object value = null;

            try
            {
                if (jmfPart_.IsPresent(accessor))
                {
                    return jmfPart_.GetValue(accessor);
                }
            }
            catch (JMFException e)
            {
                FFDCFilter.ProcessException(e,
                                            "IBM.XMS.Formats.MFP.JsMsgPart.GetField",
                                            "XMS_MFP_26",
                                            this,
                                            new Object[] { accessor });

                // null is returned both for a failed read and for an absent field, so callers
                // can't tell the two apart from the result.
                return null;
            }
            return value;
        }


        // -------------------------------------------------------------------------
        // JAVA BASIC-TYPE-SPECIFIC METHODS      
        // -------------------------------------------------------------------------
        internal void SetIntField(int accessor, int value)
        {
            try
            {
                jmfPart_.SetInt(accessor, value);
            }
            catch (JMFException e)
            {
                FFDCFilter.ProcessException(e,
                                            "IBM.XMS.Formats.MFP.JsMsgPart.SetIntField",
                                            "XMS_MFP_33",
                                            this,
                                            new Object[] { accessor, value });

                return;
            }
        }

        internal int GetIntField(int accessor)
        {
            // 0 stands for absent as well as for a failed read, so a stored 0, a missing field and
            // an error all look the same to the caller.
            int value = 0;

            try
            {
                if (jmfPart_.IsPresent(accessor))
                {
                    value = jmfPart_.GetInt(accessor);
                }
            }
            catch (JMFException e)
            {
                FFDCFilter.ProcessException(e,
                                            "IBM.XMS.Formats.MFP.JsMsgPart.GetIntField",
                                            "XMS_MFP_27",
                                            this,
                                            new Object[] { accessor });
                return 0;
            }
            return value;
        }

        internal void SetLongField(int accessor, long value)
        {
            try
            {
                // As with SetIntField, a JMFException leaves the field unchanged and is only
                // reported to FFDC.
                jmfPart_.SetLong(accessor, value);
            }
            catch (JMFException e)
            {
                FFDCFilter.ProcessException(e,
                                            "IBM.XMS.Formats.MFP.JsMsgPart.SetLongField",
                                            "XMS_MFP_34",
                                            this,
                                            new Object[] { accessor, value });

                return;
            }

            return;
        }

        internal long GetLongField(int accessor)
        {
            // Default 0L is returned when the field is absent or GetLong fails.
            long value = 0L;

            try
            {
                if (jmfPart_.IsPresent(accessor))
                {
                    value = jmfPart_.GetLong(accessor);
                }
            }
            catch (JMFException e)
            {
                FFDCFilter.ProcessException(e,
                                            "IBM.XMS.Formats.MFP.JsMsgPart.GetLongField",
                                            "XMS_MFP_28",
                                            this,
                                            new Object[] { accessor });
                return 0L;
            }

            return value;
        }

        internal void SetBooleanField(int accessor, bool value)
        {
            try
            {
                jmfPart_.SetBoolean(accessor, value);
            }
            catch (JMFException e)
            {
                FFDCFilter.ProcessException(e,
                                            "IBM.XMS.Formats.MFP.JsMsgPart.SetBooleanField",
                                            "XMS_MFP_30",
                                            this,
                                            new Object[] { accessor, value });

                return;
            }
        }

        internal bool GetBooleanField(int accessor)
        {
            // An absent field reads as false, the same as a stored false.
            bool value = false;

            try
            {
                if (jmfPart_.IsPresent(accessor))
                {
                    value = jmfPart_.GetBoolean(accessor);
                }
            }
            catch (JMFException e)
            {
                FFDCFilter.ProcessException(e,
                                            "IBM.XMS.Formats.MFP.JsMsgPart.GetBooleanField",
                                            "XMS_MFP_24",
                                            this,
                                            new Object[] { accessor });
                return false;
            }
            return value;
        }

        // -------------------------------------------------------------------------
        // MESSAGE-SPECIFIC METHODS
        //  
        // (methods which use the anyException types)
        // -------------------------------------------------------------------------
        internal void SetChoiceField(int accessor, int variant)
        {
            try
            {
                // The variant number of a choice is written as a plain int at the accessor, the
                // same call SetIntField makes; only the FFDC probe id differs.
                jmfPart_.SetInt(accessor, variant);
            }
            catch (JMFException e)
            {
                FFDCFilter.ProcessException(e,
                                            "IBM.XMS.Formats.MFP.JsMsgPart.SetChoiceField",
                                            "XMS_MFP_31",
                                            this,
                                            new Object[] { accessor, variant });

                return;
            }
        }

        internal int GetChoiceField(int accessor)
        {
            // An absent choice reads as variant 0; for example, reading JmsTextBodyAccess.BODY
            // this way on a part without that field gives 0, the same number as IS_BODY_EMPTY.
            int value = 0;

            try
            {
                if (jmfPart_.IsPresent(accessor))
                {
                    value = jmfPart_.GetInt(accessor);
                }
            }
            catch (JMFException e)
            {
                FFDCFilter.ProcessException(e,
                                            "IBM.XMS.Formats.MFP.JsMsgPart.GetChoiceField",
                                            "XMS_MFP_25",
                                            this,
                                            new Object[] { accessor });
                return 0;
            }
            return value;
        }

        internal void SetPart(int accessor, JMFSchema schema)
        {
            try
            {
                // NewNativePart builds a new part from the schema, and SetValue stores it at the
                // accessor, so any part already there is replaced.
                jmfPart_.SetValue(accessor, jmfPart_.NewNativePart(schema));
            }
            catch (JMFException e)
            {
                // Failure leaves the accessor without the new part; the schema is logged with the
                // accessor so the FFDC record shows which nested type was requested.
                FFDCFilter.ProcessException(e,
                                            "IBM.XMS.Formats.MFP.JsMsgPart.SetPart",
                                            "XMS_MFP_35",
                                            this,
                                            new Object[] { accessor, schema });

                return;
            }

            return;
        }

        internal JsMsgPart GetPart(int accessor, JMFSchema schema)
        {
            // Stays null when the accessor holds no part, and a read failure also gives null, so
            // callers must check before use.
            JsMsgPart part = null;
            try
            {
                if (jmfPart_.IsPresent(accessor))
                {
                    // Each call builds a new JsMsgPart wrapper around the native part that
                    // GetNativePart returns for this accessor and schema.
                    part = new JsMsgPart(jmfPart_.GetNativePart(accessor, schema));
                }
            }
            catch (JMFException e)
            {
                FFDCFilter.ProcessException(e,
                                            "IBM.XMS.Formats.MFP.JsMsgPart.GetPart",
                                            "XMS_MFP_29",
                                            this,
                                            new Object[] { accessor, schema });

                return null;
            }
            return part;
        }
    }
}
