namespace Torrinor.BusinessDomains.Animations.AnimationDetails
{
    using Torrinor.BusinessDomains.Animations.FileAccess;

    /// <summary>
    /// Loads the dialog configuration of the uploaded HTML animations from their files.
    /// </summary>
    public class DialogConfigLoader : IAnimationDialogConfigLoader
    {
        private readonly IAnimationFileReader animationFileReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogConfigLoader"/> class.
        /// </summary>
        /// <param name="animationFileReader">
        /// Reads the files of the animations.
        /// </param>
        public DialogConfigLoader(IAnimationFileReader animationFileReader)
        {
            this.animationFileReader = animationFileReader;
        }
    }
}
