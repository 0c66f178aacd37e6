namespace Torrinor.BusinessDomains.Animations.AnimationDetails
{
    /// <summary>
    /// Tells when the files of the uploaded HTML animations were last changed.
    /// </summary>
    public interface IAnimationModificationDetailsProvider
    {
    }
}
