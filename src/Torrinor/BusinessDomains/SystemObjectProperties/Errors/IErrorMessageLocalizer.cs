namespace Torrinor.BusinessDomains.SystemObjectProperties.Errors
{
    /// <summary>
    /// Localizes the error messages of system objects.
    /// </summary>
    public interface IErrorMessageLocalizer
    {
    }
}
