namespace Torrinor.BusinessDomains.Animations
{
    using System.Collections.Generic;

    /// <summary>
    /// Lists the HTML animations that have been uploaded.
    /// </summary>
    public interface IAnimationListProvider
    {
        /// <summary>
        /// The names of the uploaded animations.
        /// </summary>
        IEnumerable<string> GetAnimationNames();
    }
}
