namespace Torrinor.BusinessDomains.Animations.AnimationDetails
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Gives the details of the uploaded HTML animations.
    /// </summary>
    public interface IAnimationDetailsProvider
    {
        /// <summary>
        /// The details of the animation.
        /// </summary>
        Task<UploadedAnimationDetails> GetAnimationDetails(string animationName, CancellationToken token);
    }
}
