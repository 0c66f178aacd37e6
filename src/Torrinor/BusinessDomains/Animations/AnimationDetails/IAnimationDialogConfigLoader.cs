namespace Torrinor.BusinessDomains.Animations.AnimationDetails
{
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Loads the dialog configuration of the uploaded HTML animations.
    /// </summary>
    public interface IAnimationDialogConfigLoader
    {
        /// <summary>
        /// The configuration of the animation's dialog; null when it has none.
        /// </summary>
        Task<JToken> LoadDialogConfig(string animationName, CancellationToken token);
    }
}
