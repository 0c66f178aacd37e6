namespace Torrinor.BusinessDomains.Animations.AnimationDetails
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Gives the details of the uploaded HTML animations: their dialog configuration and when they
    /// were last changed.
    /// </summary>
    public class AnimationDetailsProvider : IAnimationDetailsProvider
    {
        private readonly IAnimationDialogConfigLoader dialogConfigLoader;

        private readonly IAnimationModificationDetailsProvider modificationDetailsProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationDetailsProvider"/> class.
        /// </summary>
        /// <param name="dialogConfigLoader">
        /// Loads the dialog configuration of the animations.
        /// </param>
        /// <param name="modificationDetailsProvider">
        /// Tells when the animations were last changed.
        /// </param>
        public AnimationDetailsProvider(IAnimationDialogConfigLoader dialogConfigLoader, IAnimationModificationDetailsProvider modificationDetailsProvider)
        {
            this.dialogConfigLoader = dialogConfigLoader;
            this.modificationDetailsProvider = modificationDetailsProvider;
        }

        /// <summary>
        /// The details of the animation.
        /// </summary>
        public async Task<UploadedAnimationDetails> GetAnimationDetails(string animationName, CancellationToken token)
        {
            return new UploadedAnimationDetails
            {
                Name = animationName,
                DialogConfig = await this.dialogConfigLoader.LoadDialogConfig(animationName, token),
                LastModified = this.modificationDetailsProvider.GetLastModified(animationName)
            };
        }
    }
}
