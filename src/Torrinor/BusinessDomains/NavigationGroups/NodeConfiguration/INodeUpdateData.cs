namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    using System.Collections.Generic;

    /// <summary>
    /// A node to add or change: its id (ignored when adding) and its changed properties by their
    /// rendering names ("positioningLeft", "positioningTop", "width", "height", "displayIndex",
    /// "displayText", "hintText", "animationName", "aspectLocked").
    /// </summary>
    public interface INodeUpdateData
    {
        long NodeId { get; }

        IDictionary<string, object> UpdatedProperties { get; }
    }
}
