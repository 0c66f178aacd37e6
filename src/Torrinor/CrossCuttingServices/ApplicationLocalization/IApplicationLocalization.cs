namespace Torrinor.CrossCuttingServices.ApplicationLocalization
{
    /// <summary>
    /// The locale the current user's texts are given in.
    /// </summary>
    public interface IApplicationLocalization
    {
    }
}
