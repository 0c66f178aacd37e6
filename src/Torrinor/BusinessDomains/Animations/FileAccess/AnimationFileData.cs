namespace Torrinor.BusinessDomains.Animations.FileAccess
{
    using System.Collections.Generic;

    /// <summary>
    /// A file of an uploaded HTML animation, as it was asked for.
    /// </summary>
    public class AnimationFileData
    {
        /// <summary>
        /// Whether the animation has the file.
        /// </summary>
        public bool HasFile { get; set; }

        public IEnumerable<byte> FileContents { get; set; }
    }
}
