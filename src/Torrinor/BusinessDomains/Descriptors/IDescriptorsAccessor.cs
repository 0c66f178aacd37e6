namespace Torrinor.BusinessDomains.Descriptors
{
    /// <summary>
    /// Reads the descriptors of system objects.
    /// </summary>
    public interface IDescriptorsAccessor
    {
    }
}
