namespace Torrinor.BusinessDomains.Animations.FileAccess
{
    /// <summary>
    /// Writes the files of the uploaded HTML animations.
    /// </summary>
    public interface IAnimationFileWriter
    {
    }
}
