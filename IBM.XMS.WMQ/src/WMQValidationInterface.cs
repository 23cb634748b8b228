/*
 * Contract for a property validator: converts values to and from canonical form, names domains,
 * and checks single and cross-property validity.
 */
namespace IBM.XMS.WMQ
{
    public interface WMQValidationInterface
    {
        WMQPropertyValidatorDataType FromCanonical(string keyIn, 
                                                    object valueIn);

        string GetDomainName(int domain);
        WMQPropertyValidatorDataType ToCanonical(string keyIn, 
                                                object valueIn);

        bool Validate(object value, object propContext);
        bool CrossPropertyValidate(object propContext);
    }
}
