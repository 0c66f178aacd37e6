namespace Torrinor.BusinessDomains.SystemObjectProperties.ValueReading
{
    /// <summary>
    /// Tells whether a system object has a display value.
    /// </summary>
    public class HasDisplayValueProvider : IHasDisplayValueProvider
    {
    }
}
