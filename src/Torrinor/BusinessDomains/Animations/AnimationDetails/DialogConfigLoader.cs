namespace Torrinor.BusinessDomains.Animations.AnimationDetails
{
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;
    using Torrinor.BusinessDomains.Animations.FileAccess;

    /// <summary>
    /// Loads the dialog configuration of the uploaded HTML animations from their files: the JSON
    /// file DialogConfig.json of an animation.
    /// </summary>
    public class DialogConfigLoader : IAnimationDialogConfigLoader
    {
        private const string DialogConfigFileName = "DialogConfig.json";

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

        /// <summary>
        /// The configuration of the animation's dialog; null when it has none.
        /// </summary>
        public async Task<JToken> LoadDialogConfig(string animationName, CancellationToken token)
        {
            byte[] contents = await this.animationFileReader.ReadFileAsync(animationName, DialogConfigFileName, token);
            if (contents == null)
            {
                return null;
            }

            using (var reader = new StreamReader(new MemoryStream(contents)))
            {
                return JToken.Parse(reader.ReadToEnd());
            }
        }
    }
}
