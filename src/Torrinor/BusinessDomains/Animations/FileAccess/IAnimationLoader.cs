namespace Torrinor.BusinessDomains.Animations.FileAccess
{
    /// <summary>
    /// Loads the files of the uploaded HTML animations.
    /// </summary>
    public interface IAnimationLoader
    {
    }
}
