namespace Torrinor.BusinessDomains.Animations.FileAccess
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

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

        /// <summary>
        /// The names of the animation's files of the type (the extension, such as js).
        /// </summary>
        public Task<IEnumerable<string>> GetUploadedFilesForAnimation(string animationName, string fileType, CancellationToken token)
        {
            return Task.FromResult(this.animationFileReader.GetFileNames(animationName, "*." + fileType));
        }

        /// <summary>
        /// The animation's file.
        /// </summary>
        public async Task<AnimationFileData> GetFileContentsAsync(string animationName, string fileName, CancellationToken token)
        {
            byte[] contents = await this.animationFileReader.ReadFileAsync(animationName, fileName, token);
            return new AnimationFileData { HasFile = contents != null, FileContents = contents };
        }
    }
}
