namespace Torrinor.BusinessDomains.SystemObjectProperties.ObjectValues
{
    /// <summary>
    /// Whether an object's value is set automatically or by an operator.
    /// </summary>
    public enum OverrideValue
    {
        Auto = 0,
        Manual = 1
    }
}
