namespace Torrinor.BusinessDomains.Animations.Upload
{
    /// <summary>
    /// Gives the uploaded HTML animations.
    /// </summary>
    public interface IUploadedAnimations
    {
    }
}
