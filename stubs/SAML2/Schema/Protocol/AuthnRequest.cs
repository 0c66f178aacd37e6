// Stand-in for the SAML2 NuGet package (SAML2.dll), which is not served here: its XmlSerializer
// classes of the SAML 2.0 protocol schema (namespace urn:oasis:names:tc:SAML:2.0:protocol), with
// only the members that SAMLController and SAMLManager use. Elements and attributes not listed here
// are skipped when a document is read.

using System;
using System.Globalization;
using System.Xml.Serialization;
using SAML2.Schema.Core;

namespace SAML2.Schema.Protocol
{
    /// <summary>
    /// An authentication request of the service provider to the identity provider.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:protocol")]
    [XmlRoot("AuthnRequest", Namespace = "urn:oasis:names:tc:SAML:2.0:protocol", IsNullable = false)]
    public class AuthnRequest
    {
        /// <summary>
        /// Gets or sets the issuer of the request (the service provider).
        /// </summary>
        [XmlElement("Issuer", Namespace = "urn:oasis:names:tc:SAML:2.0:assertion", Order = 1)]
        public NameId Issuer { get; set; }

        /// <summary>
        /// Gets or sets what name identifier the request asks for.
        /// </summary>
        [XmlElement("NameIDPolicy", Order = 2)]
        public NameIdPolicy NameIdPolicy { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the request.
        /// </summary>
        [XmlAttribute("ID")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the SAML version of the request ("2.0").
        /// </summary>
        [XmlAttribute("Version")]
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the time (UTC) the request was made.
        /// </summary>
        [XmlIgnore]
        public DateTime? IssueInstant { get; set; }

        /// <summary>
        /// Gets or sets <see cref="IssueInstant"/> as written in the document (xs:dateTime).
        /// </summary>
        [XmlAttribute("IssueInstant")]
        public string IssueInstantString
        {
            get
            {
                return this.IssueInstant.HasValue
                    ? this.IssueInstant.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                    : null;
            }

            set
            {
                this.IssueInstant = string.IsNullOrEmpty(value)
                    ? (DateTime?)null
                    : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            }
        }

        /// <summary>
        /// Gets or sets whether the identity provider must authenticate the user afresh.
        /// </summary>
        [XmlAttribute("ForceAuthn")]
        public bool ForceAuthn { get; set; }

        /// <summary>
        /// Gets or sets whether the identity provider must not interact with the user.
        /// </summary>
        [XmlAttribute("IsPassive")]
        public bool IsPassive { get; set; }

        /// <summary>
        /// Gets or sets the binding the response is to be sent with (a URI).
        /// </summary>
        [XmlAttribute("ProtocolBinding")]
        public string ProtocolBinding { get; set; }
    }
}
