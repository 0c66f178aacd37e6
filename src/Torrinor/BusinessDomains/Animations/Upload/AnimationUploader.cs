namespace Torrinor.BusinessDomains.Animations.Upload
{
    using Torrinor.BusinessDomains.Animations.Extraction;
    using Torrinor.BusinessDomains.Animations.FileAccess;

    /// <summary>
    /// Stores uploaded HTML animations: extracts the files of an uploaded RCA package and writes
    /// them, and writes the files uploaded for an animation.
    /// </summary>
    public class AnimationUploader : IAnimationUploader
    {
        private readonly IRCAExtractor rcaExtractor;

        private readonly IAnimationFileWriter animationFileWriter;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationUploader"/> class.
        /// </summary>
        /// <param name="rcaExtractor">
        /// Extracts the files of RCA packages.
        /// </param>
        /// <param name="animationFileWriter">
        /// Writes the files of the animations.
        /// </param>
        public AnimationUploader(IRCAExtractor rcaExtractor, IAnimationFileWriter animationFileWriter)
        {
            this.rcaExtractor = rcaExtractor;
            this.animationFileWriter = animationFileWriter;
        }
    }
}
