namespace Torrinor.BusinessDomains.Descriptors.SimpleDescriptors
{
    /// <summary>
    /// A described object (such as a group a user can land on) as lists show it. Lists are
    /// serialized from the implementing objects, which carry the members shown.
    /// </summary>
    public interface ISimpleDescriptor
    {
    }
}
