namespace RCWebViewDBLibrary.Components.WindowsCertificates
{
    /// <summary>
    /// A certificate of a store as the certificate list shows it.
    /// </summary>
    public interface ICertificateListDetails
    {
    }
}
