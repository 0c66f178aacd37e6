namespace Torrinor.BusinessDomains.Animations.FileAccess
{
    /// <summary>
    /// Reads the files of the uploaded HTML animations.
    /// </summary>
    public interface IAnimationFileReader
    {
    }
}
