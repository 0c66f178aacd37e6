namespace Torrinor.BusinessDomains.Animations.AnimationDetails
{
    /// <summary>
    /// Loads the dialog configuration of the uploaded HTML animations.
    /// </summary>
    public interface IAnimationDialogConfigLoader
    {
    }
}
