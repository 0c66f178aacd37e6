namespace Torrinor.BusinessDomains.Animations.AnimationDetails
{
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
    }
}
