/*
 * Sets the contract that every property validator meets: map a value to and from the canonical
 * domain, name a domain by its number, and check either a single value or a whole property
 * context.
 */
using System;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Client.WMQ;
using IBM.XMS.Provider;
using IBM.XMS.Admin;
using IBM.XMS.Admin.Objects;

namespace IBM.XMS.Client.WMQ
{
   public abstract class WmqValidationInterface
   {
      public abstract WmqPropertyValidatorDataType FromCanonical(String keyIn, Object valueIn) ;
      public abstract String GetDomainName(int domain);
      public abstract WmqPropertyValidatorDataType ToCanonical(String keyIn, Object valueIn);
      public abstract Boolean Validate(Object value, Object propContext);
      public abstract Boolean CrossPropertyValidate(Object propContext);
      
   }

}
