namespace Torrinor.DataPersistence.Animations
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Torrinor.BusinessDomains.Animations;
    using Torrinor.BusinessDomains.Animations.FileAccess;
    using Torrinor.CrossCuttingServices.FileIO;

    /// <summary>
    /// Lists the HTML animations found in the animation folder.
    /// </summary>
    public class AnimationListProvider : IAnimationListProvider
    {
        private readonly IAnimationPathProvider animationPathProvider;

        private readonly IFileSystemReader fileSystemReader;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnimationListProvider"/> class.
        /// </summary>
        /// <param name="animationPathProvider">
        /// Gives the folder of the animations.
        /// </param>
        /// <param name="fileSystemReader">
        /// Reads the file system.
        /// </param>
        public AnimationListProvider(IAnimationPathProvider animationPathProvider, IFileSystemReader fileSystemReader)
        {
            this.animationPathProvider = animationPathProvider;
            this.fileSystemReader = fileSystemReader;
        }

        /// <summary>
        /// The names of the uploaded animations: the folders in the animation folder.
        /// </summary>
        public IEnumerable<string> GetAnimationNames()
        {
            return this.fileSystemReader.GetDirectories(this.animationPathProvider.AnimationDirectory).Select(Path.GetFileName).ToList();
        }
    }
}
