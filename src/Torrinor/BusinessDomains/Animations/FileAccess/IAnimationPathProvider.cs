namespace Torrinor.BusinessDomains.Animations.FileAccess
{
    /// <summary>
    /// Gives the folder the uploaded HTML animations are kept in.
    /// </summary>
    public interface IAnimationPathProvider
    {
    }
}
