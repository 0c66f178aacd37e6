namespace RCWebViewDBLibrary.Components.Object_Selection.User_Home_Groups
{
    using System.Collections.Generic;
    using Torrinor.BusinessDomains.Descriptors.SimpleDescriptors;

    /// <summary>
    /// Gives the groups a user can choose as its home group.
    /// </summary>
    public interface IHomeGroupAccessor
    {
        /// <summary>
        /// Gets the groups, or null when there are none to give.
        /// </summary>
        IEnumerable<ISimpleDescriptor> HomeGroups { get; }
    }
}
