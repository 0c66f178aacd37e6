namespace Torrinor.BusinessDomains.SystemObjectProperties.ValueReading
{
    /// <summary>
    /// Tells which values a system object supports.
    /// </summary>
    public interface IObjectSupportsValuesProvider
    {
    }
}
