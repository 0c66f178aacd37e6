namespace Torrinor.BusinessDomains.Animations.FileAccess
{
    /// <summary>
    /// Loads the files of the uploaded HTML animations through the animation file reader.
    /// </summary>
    public class AnimationLoader : IAnimationLoader
    {
        private readonly IAnimationFileReader animationFileReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationLoader"/> class.
        /// </summary>
        /// <param name="animationFileReader">
        /// Reads the files of the animations.
        /// </param>
        public AnimationLoader(IAnimationFileReader animationFileReader)
        {
            this.animationFileReader = animationFileReader;
        }
    }
}
