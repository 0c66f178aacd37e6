namespace Torrinor.CrossCuttingServices.ApplicationLocalization
{
    /// <summary>
    /// Manages the localized texts of the application.
    /// </summary>
    public interface ILocalizationManager
    {
    }
}
