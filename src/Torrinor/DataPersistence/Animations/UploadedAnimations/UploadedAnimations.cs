namespace Torrinor.DataPersistence.Animations.UploadedAnimations
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Torrinor.BusinessDomains.Animations;
    using Torrinor.BusinessDomains.Animations.AnimationDetails;
    using Torrinor.BusinessDomains.Animations.Upload;

    /// <summary>
    /// Gives the uploaded HTML animations with their details.
    /// </summary>
    public class UploadedAnimations : IUploadedAnimations
    {
        private readonly IAnimationListProvider animationListProvider;

        private readonly IAnimationDetailsProvider animationDetailsProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="UploadedAnimations"/> class.
        /// </summary>
        /// <param name="animationListProvider">
        /// Lists the uploaded animations.
        /// </param>
        /// <param name="animationDetailsProvider">
        /// Gives the details of the animations.
        /// </param>
        public UploadedAnimations(IAnimationListProvider animationListProvider, IAnimationDetailsProvider animationDetailsProvider)
        {
            this.animationListProvider = animationListProvider;
            this.animationDetailsProvider = animationDetailsProvider;
        }

        /// <summary>
        /// The uploaded animations with their details.
        /// </summary>
        public async Task<IEnumerable<UploadedAnimationDetails>> GetUploadedAnimations(CancellationToken token)
        {
            var animations = new List<UploadedAnimationDetails>();
            foreach (string animationName in this.animationListProvider.GetAnimationNames())
            {
                animations.Add(await this.animationDetailsProvider.GetAnimationDetails(animationName, token));
            }

            return animations;
        }
    }
}
