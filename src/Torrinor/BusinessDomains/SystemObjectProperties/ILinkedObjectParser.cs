namespace Torrinor.BusinessDomains.SystemObjectProperties
{
    /// <summary>
    /// Parses the system objects linked to other objects.
    /// </summary>
    public interface ILinkedObjectParser
    {
    }
}
