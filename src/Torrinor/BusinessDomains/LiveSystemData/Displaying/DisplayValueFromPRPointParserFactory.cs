namespace Torrinor.BusinessDomains.LiveSystemData.Displaying
{
    /// <summary>
    /// Creates display-value builders that parse the points read from the device service.
    /// </summary>
    public class DisplayValueFromPRPointParserFactory : IDisplayValueBuilderFactory
    {
    }
}
