// Stand-in for the SAML2 NuGet package (SAML2.dll), which is not served here: its XmlSerializer
// classes of the SAML 2.0 protocol schema (namespace urn:oasis:names:tc:SAML:2.0:protocol), with
// only the members that SAMLController and SAMLManager use. Elements and attributes not listed here
// are skipped when a document is read.

using System;
using System.Xml.Serialization;
using SAML2.Schema.Core;

namespace SAML2.Schema.Protocol
{
    /// <summary>
    /// The response of the identity provider to an authentication request: a status and the
    /// assertions.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:protocol")]
    [XmlRoot("Response", Namespace = "urn:oasis:names:tc:SAML:2.0:protocol", IsNullable = false)]
    public class Response
    {
        /// <summary>
        /// Gets or sets the status of the response.
        /// </summary>
        [XmlElement("Status")]
        public Status Status { get; set; }

        /// <summary>
        /// Gets or sets the assertions (as <see cref="Assertion"/>); null when there are none.
        /// </summary>
        [XmlElement("Assertion", typeof(Assertion), Namespace = "urn:oasis:names:tc:SAML:2.0:assertion")]
        public object[] Items { get; set; }

        /// <summary>
        /// Gets or sets the id of the request this responds to; null when the response is
        /// unsolicited.
        /// </summary>
        [XmlAttribute("InResponseTo")]
        public string InResponseTo { get; set; }

        /// <summary>
        /// Gets or sets the URL the response was sent to; null when not given.
        /// </summary>
        [XmlAttribute("Destination")]
        public string Destination { get; set; }
    }
}
