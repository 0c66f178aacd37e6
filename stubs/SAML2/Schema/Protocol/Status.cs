// Stand-in for the SAML2 NuGet package (SAML2.dll), which is not served here: its XmlSerializer
// classes of the SAML 2.0 protocol schema (namespace urn:oasis:names:tc:SAML:2.0:protocol), with
// only the members that SAMLController and SAMLManager use. Elements and attributes not listed here
// are skipped when a document is read.

using System;
using System.Xml.Serialization;

namespace SAML2.Schema.Protocol
{
    /// <summary>
    /// The status of a response.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:protocol")]
    [XmlRoot("Status", Namespace = "urn:oasis:names:tc:SAML:2.0:protocol", IsNullable = false)]
    public class Status
    {
        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        [XmlElement("StatusCode")]
        public StatusCode StatusCode { get; set; }
    }
}
