namespace RCWebViewDBLibrary.Components.WindowsCertificates
{
    using System;

    /// <summary>
    /// A certificate of a store as the certificate list shows it.
    /// </summary>
    public interface ICertificateListDetails
    {
        string Thumbprint { get; }

        string Subject { get; }

        string Issuer { get; }

        string FriendlyName { get; }

        DateTime ValidFrom { get; }

        DateTime ValidTo { get; }

        bool HasPrivateKey { get; }
    }
}
