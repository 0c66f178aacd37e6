// Stand-in for the SAML2 NuGet package (SAML2.dll), which is not served here: its XmlSerializer
// classes of the SAML 2.0 protocol schema (namespace urn:oasis:names:tc:SAML:2.0:protocol), with
// only the members that SAMLController and SAMLManager use. Elements and attributes not listed here
// are skipped when a document is read.

using System;
using System.Xml.Serialization;

namespace SAML2.Schema.Protocol
{
    /// <summary>
    /// What name identifier an authentication request asks for.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:protocol")]
    [XmlRoot("NameIDPolicy", Namespace = "urn:oasis:names:tc:SAML:2.0:protocol", IsNullable = false)]
    public class NameIdPolicy
    {
        /// <summary>
        /// Gets or sets whether the identity provider may create an identifier for the subject.
        /// </summary>
        [XmlAttribute("AllowCreate")]
        public bool AllowCreate { get; set; }

        /// <summary>
        /// Gets or sets the format of the identifier asked for (a URI).
        /// </summary>
        [XmlAttribute("Format")]
        public string Format { get; set; }
    }
}
