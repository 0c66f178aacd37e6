namespace Torrinor.DataPersistence.Animations
{
    using Torrinor.BusinessDomains.Animations.FileAccess;

    /// <summary>
    /// Gives the folder the uploaded HTML animations are kept in.
    /// </summary>
    public class AnimationPathProvider : IAnimationPathProvider
    {
        private readonly string animationDirectory;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationPathProvider"/> class.
        /// </summary>
        /// <param name="animationDirectory">
        /// The physical path of the folder of the uploaded animations.
        /// </param>
        public AnimationPathProvider(string animationDirectory)
        {
            this.animationDirectory = animationDirectory;
        }

        /// <summary>
        /// The physical path of the folder; each animation has a folder of its name in it.
        /// </summary>
        public string AnimationDirectory => this.animationDirectory;
    }
}
