namespace Torrinor.DataPersistence.Animations
{
    using Torrinor.BusinessDomains.Animations.AnimationDetails;
    using Torrinor.BusinessDomains.Animations.FileAccess;
    using Torrinor.CrossCuttingServices.FileIO;

    /// <summary>
    /// Reads the files of the uploaded HTML animations, and when they were last changed, from the
    /// animation folder.
    /// </summary>
    public class AnimationFileReader : IAnimationFileReader, IAnimationModificationDetailsProvider
    {
        private readonly IAnimationPathProvider animationPathProvider;

        private readonly IFileSystemReader fileSystemReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationFileReader"/> class.
        /// </summary>
        /// <param name="animationPathProvider">
        /// Gives the folder of the animations.
        /// </param>
        /// <param name="fileSystemReader">
        /// Reads the file system.
        /// </param>
        public AnimationFileReader(IAnimationPathProvider animationPathProvider, IFileSystemReader fileSystemReader)
        {
            this.animationPathProvider = animationPathProvider;
            this.fileSystemReader = fileSystemReader;
        }
    }
}
