namespace Torrinor.BusinessDomains.Animations.Upload
{
    /// <summary>
    /// Stores uploaded HTML animations and the files that belong to them.
    /// </summary>
    public interface IAnimationUploader
    {
    }
}
