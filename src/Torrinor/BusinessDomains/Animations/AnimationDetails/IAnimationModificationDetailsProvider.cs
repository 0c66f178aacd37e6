namespace Torrinor.BusinessDomains.Animations.AnimationDetails
{
    using System;

    /// <summary>
    /// Tells when the files of the uploaded HTML animations were last changed.
    /// </summary>
    public interface IAnimationModificationDetailsProvider
    {
        /// <summary>
        /// When the animation's files were last changed, in UTC.
        /// </summary>
        DateTime GetLastModified(string animationName);
    }
}
