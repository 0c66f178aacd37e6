namespace Torrinor.BusinessDomains.Animations.AnimationDetails
{
    /// <summary>
    /// Gives the details of the uploaded HTML animations.
    /// </summary>
    public interface IAnimationDetailsProvider
    {
    }
}
