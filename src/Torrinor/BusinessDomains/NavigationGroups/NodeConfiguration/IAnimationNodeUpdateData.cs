namespace Torrinor.BusinessDomains.NavigationGroups.NodeConfiguration
{
    using System.Collections.Generic;

    /// <summary>
    /// An animation node to add or change; a null list is left as it is.
    /// </summary>
    public interface IAnimationNodeUpdateData : INodeUpdateData
    {
        IList<IAssociatedObjectData> ClickDestinationsMap { get; }

        /// <summary>
        /// The objects of the animation's gels.
        /// </summary>
        IList<IAssociatedObjectData> LinkedObjectsMap { get; }

        IList<IAnimationNodeAttribute> SpecialAttributes { get; }
    }
}
