namespace Torrinor.BusinessDomains.Animations
{
    /// <summary>
    /// Logs the exceptions of the animation services.
    /// </summary>
    public interface IExceptionLogger
    {
    }
}
