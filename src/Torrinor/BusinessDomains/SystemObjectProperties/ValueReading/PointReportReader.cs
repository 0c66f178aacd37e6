namespace Torrinor.BusinessDomains.SystemObjectProperties.ValueReading
{
    /// <summary>
    /// Reads the point reports of systems.
    /// </summary>
    public class PointReportReader
    {
    }
}
