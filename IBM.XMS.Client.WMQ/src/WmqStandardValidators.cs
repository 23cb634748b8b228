/*
 * Validates property values and maps them between a per-validator domain and the canonical domain.
 * WmqPropertyValidator does the mapping through lookup tables and has a cross-property check that
 * always passes. Each abstract subclass adds only a Validate rule, based on type or length.
 * Subclasses fill domainNames and valueToCanMappings, then call ReverseValueMappings so that
 * FromCanonical has reverse tables; until then FromCanonical passes values through unchanged.
 */
using System;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Client.WMQ;
using IBM.XMS.Provider;
using IBM.XMS.Admin;
using IBM.XMS.Admin.Objects;



namespace IBM.XMS.Client.WMQ
{
   // This class defines a series of factory methods and standard validators
   // which are used as implementations (primarily) of the XmsFactoryFactory
   // and the XmsPropertyContext validation requirements. 

   public class WmqStandardValidators
   {
      public WmqStandardValidators() {}

      public abstract class WmqPropertyValidator 
         : WmqValidationInterface
      {
         /// <summary>
         /// The domain this validator maps from and to; when it equals the canonical domain, both
         /// directions return the value as given.
         /// </summary>
         protected internal int mapperDomain;
         /// <summary>
         /// Maps a domain number to its name; looking up an unregistered number gives null.
         /// </summary>
         protected internal Hashtable domainNames = Hashtable.Synchronized(new Hashtable());
         /// <summary>
         /// Keyed by domain number; each entry is a Hashtable from a domain value to its canonical
         /// value.
         /// </summary>
         protected internal Hashtable valueToCanMappings = new Hashtable();
         /// <summary>
         /// Filled only by ReverseValueMappings, as the mirror image of valueToCanMappings.
         /// </summary>
         protected internal Hashtable valueFromCanMappings = new Hashtable();

         public WmqPropertyValidator(int domain)
         {
            mapperDomain = domain;
            
         }

         // Builds the reverse value mappings (from canonical) out of the
         // mappings to canonical, for each mapped domain.

         protected internal virtual void ReverseValueMappings()
         {
            // If two domain values map to one canonical value, the reverse table keeps whichever
            // the enumeration visits last; for example {"Y"->1, "YES"->1} reverses to either
            // 1->"Y" or 1->"YES".
            IEnumerator mappedDomains = valueToCanMappings.Keys.GetEnumerator();
            while (mappedDomains.MoveNext())
            {
               int mappedDomain = (int) mappedDomains.Current;
               Hashtable valueMappings = (Hashtable) valueToCanMappings[mappedDomain];
               IEnumerator mappedValues = valueMappings.Keys.GetEnumerator();
               Hashtable valueReversedMappings = new Hashtable();
               while (mappedValues.MoveNext())
               {
                  Object valueIn = mappedValues.Current;
                  Object valueOut = valueMappings[valueIn];
                  valueReversedMappings[valueOut] = valueIn;
               }
               // Replaces any earlier reverse table for this domain, so calling again after adding
               // mappings refreshes it.
               valueFromCanMappings[mappedDomain] = valueReversedMappings;
            }
         }


         public override WmqPropertyValidatorDataType FromCanonical(String keyIn, Object valueIn)
         {
            String domainName = (String) domainNames[ mapperDomain ];

            Object valueOut;

            // The result is tagged with this validator's own domain name, not the canonical one.
            if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL)
            {
               valueOut = valueIn;
            }
            else
            {
               Hashtable valueMappings = (Hashtable) valueFromCanMappings[mapperDomain];
               // With no table the value passes through; with a table that lacks the value the
               // result is null, because Hashtable returns null for absent keys.
               valueOut = (valueMappings == null) ? 
                  valueIn : 
                  valueMappings[valueIn] ;
            }

            WmqPropertyValidatorDataType outVal = new WmqPropertyValidatorDataType (domainName, valueOut);

            return outVal ;
         }

         public override String GetDomainName(int domain)
         {
            try
            {
               String domainName = (String) domainNames[ domain ];
               return domainName;
            }
         
            catch(NullReferenceException )
            {
               // Return null if the domain is not recognised
               return null;
            }

         }


         // To Canonical mapper
         public override WmqPropertyValidatorDataType ToCanonical(String keyIn, Object valueIn)
         {
            // The result always carries the canonical domain's name, whatever the mapper domain
            // is.
            String domainName = (String) domainNames[ WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL ];

            Object valueOut;
            
            if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL)
            {
               valueOut = valueIn;
            }
            else
            {
               Hashtable valueMappings = (Hashtable) valueToCanMappings[mapperDomain];
               valueOut = (valueMappings == null) ? 
                  valueIn : 
                  valueMappings[valueIn] ;
            }


            WmqPropertyValidatorDataType outVal = new WmqPropertyValidatorDataType (domainName, valueOut);

            return outVal ;
         }

         /// <summary>
         /// Has no cross-property rules; subclasses override this to add them.
         /// </summary>
         public override Boolean CrossPropertyValidate(object parent)
         {
            return true ;
         }

      }


      // Base boolean property validator
      
      public abstract class WmqBooleanPropertyValidator : WmqPropertyValidator
      {
         public WmqBooleanPropertyValidator(int domain) : base(domain) {}

         /// <summary>
         /// "true"/"yes" and "false"/"no" are matched without regard to case and turned into bool
         /// before the type check, so "Yes" passes and "maybe" stays a string and fails. The
         /// converted value is used only for this check.
         /// </summary>
         public override Boolean Validate(Object value, Object parent)
         {
            if (value is String)
            {
               if (value!=null && ((String)value).ToUpper().Equals("true".ToUpper()) || ((String)value).ToUpper().Equals("yes".ToUpper()))
                  value = true;
               else if (value !=null && ((String)value).ToUpper().Equals("false".ToUpper()) || ((String)value).ToUpper().Equals("no".ToUpper()))
                  value = false;
            }

            if (!(value is bool)) return false;

            return true;
         }
   
      }
      
      
      // String property validator
      
      public abstract class WmqStringPropertyValidator : WmqPropertyValidator
      {
         public WmqStringPropertyValidator(int domain) : base (domain) {}

         public override Boolean Validate(Object value, Object parent)
         {
            // Null and any string pass; every other type fails.
            if (!(value is String) && value!= null) return false;
            
            return true;
         }
      
      }
     
      public abstract class WmqChannelNamePropertyValidator : WmqStringPropertyValidator
      {
         public WmqChannelNamePropertyValidator(int domain) : base (domain) {}

         public override Boolean Validate(Object value, Object parent)
         {
            if (value is String )
         {
            String channelName = (String)value;
            // Channel names of up to 20 characters pass. Null is not a String, so it takes the
            // else branch and fails here, although the base string validator accepts it.
            if (channelName == null || channelName.Length > 20)
               return false ;
            else
               return true;
         }
         else
         {
            return false;
         }
         }    
      }

     


      public abstract class WmqIntPropertyValidator : WmqPropertyValidator
      {
         public WmqIntPropertyValidator(int domain) : base (domain) {}

         public override Boolean Validate(Object value, Object parent)
         {
            try {
               // A numeric string such as "42" is parsed so that it passes the int check, while
               // "4x" returns false. The parsed value is discarded, and only the verdict is
               // returned.
               if (value is String) value = int.Parse((String) value);
            } catch (FormatException ) {
               
               return false;
            }
            if (!(value is int)) return false;
            
            return true;
         }

      }
      
      public abstract class WmqQueueNamePropertyValidator : WmqStringPropertyValidator
      {
         public WmqQueueNamePropertyValidator(int domain) : base (domain) {}

         public override Boolean Validate(Object value, Object parent)
         {
            if (value is String )
         {
            String queueName = (String)value;
            // Queue names of up to 48 characters pass; a 49-character name fails, and so does
            // null.
            if (queueName == null || queueName.Length > 48)
               return false ;
            else
               return true;
         }
         else
         {
            return false;
         }
         }    
      }
      public abstract class WmqTrivialPropertyValidator : WmqPropertyValidator
      {
         public WmqTrivialPropertyValidator(int domain) : base (domain) {}

         public override Boolean Validate(Object value, Object parent)
         {
            // Accepts any value, including null.
            return true;
         }

      }

   }
}
