namespace Torrinor.BusinessDomains.Animations.Upload
{
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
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

        /// <summary>
        /// Stores the files of an uploaded RCA package as the animation named as the package;
        /// returns the names of the files stored.
        /// </summary>
        public async Task<IEnumerable<string>> UploadAnimation(string fileName, MemoryStream fileStream, CancellationToken token)
        {
            string animationName = Path.GetFileNameWithoutExtension(fileName);
            fileStream.Position = 0;
            IDictionary<string, byte[]> files = this.rcaExtractor.ExtractFiles(fileStream);
            foreach (KeyValuePair<string, byte[]> file in files)
            {
                await this.animationFileWriter.WriteFileAsync(animationName, file.Key, file.Value, token);
            }

            return files.Keys;
        }

        /// <summary>
        /// Stores an uploaded file with the animation's files; returns its name.
        /// </summary>
        public async Task<IEnumerable<string>> UploadFileForAnimation(string animationName, string fileName, MemoryStream fileStream, CancellationToken token)
        {
            string name = Path.GetFileName(fileName);
            await this.animationFileWriter.WriteFileAsync(animationName, name, fileStream.ToArray(), token);
            return new[] { name };
        }
    }
}
