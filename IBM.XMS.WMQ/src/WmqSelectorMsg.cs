/*
 * Lets the matching engine's evaluator read values from one WmqMessage by identifier name while a
 * selector is evaluated. GetIdentifierValue maps a fixed set of JMS header names to the matching
 * message properties and sends every other name to GetObjectProperty. It then passes a non-null
 * value through TypeCheck against the identifier's Type, which turns a value of the wrong kind
 * into null.
 */
using System;

using IBM.XMS.Match;
using IBM.XMS.Util;

namespace IBM.XMS.WMQ
{

    /// <summary>
    /// This class is used by WmqSelector to select a message.  It ultimately
    /// is given to an evaluator that is generic in nature.  It calls the 
    /// GetIdentifierValue() method for the evaluation.
    /// </summary>
    sealed class WmqSelectorMsg : IMatchSpaceKey
    {
        /// <summary>
        /// The wrapped message; WmqSelector.IsSelected creates one wrapper for each evaluation.
        /// </summary>
        internal WmqMessage wmqMessage;

        internal WmqSelectorMsg( WmqMessage msg )
        {
            this.wmqMessage = msg;
        }

        public object GetIdentifierValue( Identifier id, bool ignoreType )
        {
            // Names are compared case-sensitively with Equals. Only the correlation id is accepted
            // under two spellings, JMSCorrelationID and JMSCorrelationId.
            string name = id.Name;
            Object value = null;

            // check for spi property names
            if ( name.StartsWith( "JMS" ) )
            {
                if ( name.Equals( "JMSCorrelationID" ) ||
                     name.Equals( "JMSCorrelationId" ) )
                {
                    value = wmqMessage.JMSCorrelationID;
                }
                else
                    if ( name.Equals( "JMSType" ) )
                {
                    value = wmqMessage.JMSType;
                }
                else
                        if ( name.Equals( "JMSTimestamp" ) )
                {
                    value = wmqMessage.JMSTimestamp;
                }
                else
                            if ( name.Equals( "JMSReplyToAsString" ) )
                {
                    value = wmqMessage.JMSReplyToAsString;
                }
                else
                                if ( name.Equals( "JMSRedelivered" ) )
                {
                    value = wmqMessage.JMSRedelivered;
                }
                else
                                    if ( name.Equals( "JMSPriority" ) )
                {
                    value = wmqMessage.JMSPriority;
                }
                else
                                        if ( name.Equals( "JMSMessageIDAsBytes" ) )
                {
                    value = wmqMessage.JMSMessageIDAsBytes;
                }
                else
                                            if ( name.Equals( "JMSMessageID" ) )
                {
                    value = wmqMessage.JMSMessageID;
                }
                else
                                                if ( name.Equals( "JMSExpiration" ) )
                {
                    value = wmqMessage.JMSExpiration;
                }
                else
                                                    if ( name.Equals( "JMSDestinationAsString" ) )
                {
                    value = wmqMessage.JMSDestinationAsString;
                }
                else
                                                        if ( name.Equals( "JMSDeliveryMode" ) )
                {
                    value = wmqMessage.JMSDeliveryMode;
                }
                else
                                                            if ( name.Equals( "JMSCorrelationIDAsBytes" ) )
                {
                    value = wmqMessage.JMSCorrelationIDAsBytes;
                }
                else
                {
                    // A JMS-prefixed name that is not in the list above, such as JMSFoo, is looked
                    // up as an ordinary property.
                    value = wmqMessage.GetObjectProperty( name );
                }
            }
            else
            {
                // application specific selector 
                value = wmqMessage.GetObjectProperty( name );
            }

            // finally, perform the type check
            if ( value != null && !ignoreType )
            {
                // Skipped when the evaluator asks to ignore types; a null value is returned as is
                // either way.
                value = TypeCheck( value, id.Type );
            }

            return value;
        }            // end getIdentifierValue()

        /// <summary>
        /// Type check the value to see if it is appropriately cast.
        /// </summary>
        private object TypeCheck( object value, int type )
        {
            // A value that fails its check becomes null rather than causing a throw. Type 0
            // accepts any value, -5 only a string, and -6 only a bool.
            switch ( type )
            {
                case 0                                    : return value;

                case -5                                   : if ( ! ( value is string ))
                                                          {
                                                              return null;
                                                          }

                                                          return value;

                case -6                                   : if ( ! ( value is bool ))
                                                          {
                                                              return null;
                                                          }

                                                          return value;

                // Any other type code needs a value that is both a value type and IConvertible. An
                // int 5 or a bool passes, while the string "5" returns null because a string is
                // not a value type.
                default                                   : if ( ! ( value is System.ValueType )) // primitive types takes the form of value types in C#
                                                          {
                                                              return null;
                                                          }
                                               
                                                          if ( ! ( value is System.IConvertible ) )
                                                          {
                                                              return null;
                                                          }

                                                          return value;
            }
        }

    }          // end class
}              // end package
