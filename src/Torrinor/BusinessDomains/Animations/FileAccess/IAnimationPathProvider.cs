namespace Torrinor.BusinessDomains.Animations.FileAccess
{
    /// <summary>
    /// Gives the folder the uploaded HTML animations are kept in.
    /// </summary>
    public interface IAnimationPathProvider
    {
        /// <summary>
        /// The physical path of the folder; each animation has a folder of its name in it.
        /// </summary>
        string AnimationDirectory { get; }
    }
}
