namespace Torrinor.BusinessDomains.Animations.AnimationDetails
{
    using System;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// An uploaded HTML animation: its name, its dialog configuration and when it was last
    /// changed.
    /// </summary>
    public class UploadedAnimationDetails
    {
        public string Name { get; set; }

        /// <summary>
        /// The configuration of the animation's dialog, as the animation's files give it; null
        /// when they give none.
        /// </summary>
        public JToken DialogConfig { get; set; }

        /// <summary>
        /// When the animation's files were last changed, in UTC.
        /// </summary>
        public DateTime LastModified { get; set; }
    }
}
