namespace Torrinor.BusinessDomains.Animations
{
    /// <summary>
    /// Lists the HTML animations that have been uploaded.
    /// </summary>
    public interface IAnimationListProvider
    {
    }
}
