namespace Torrinor.BusinessDomains.SystemObjectProperties.ValueReading
{
    /// <summary>
    /// Tells whether a system object has a display value.
    /// </summary>
    public interface IHasDisplayValueProvider
    {
    }
}
