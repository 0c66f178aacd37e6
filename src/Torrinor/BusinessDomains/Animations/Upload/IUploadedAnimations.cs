namespace Torrinor.BusinessDomains.Animations.Upload
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Torrinor.BusinessDomains.Animations.AnimationDetails;

    /// <summary>
    /// Gives the uploaded HTML animations.
    /// </summary>
    public interface IUploadedAnimations
    {
        /// <summary>
        /// The uploaded animations with their details.
        /// </summary>
        Task<IEnumerable<UploadedAnimationDetails>> GetUploadedAnimations(CancellationToken token);
    }
}
