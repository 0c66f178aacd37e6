// Stand-in for the SAML2 NuGet package (SAML2.dll), which is not served here: its XmlSerializer
// classes of the SAML 2.0 assertion schema (namespace urn:oasis:names:tc:SAML:2.0:assertion),
// with only the members that SAMLController and SAMLManager use. Elements and attributes not
// listed here are skipped when a document is read.

using System;
using System.Xml.Serialization;

namespace SAML2.Schema.Core
{
    /// <summary>
    /// A name identifier (the NameID of a subject, or the Issuer of a message).
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:assertion")]
    [XmlRoot("NameID", Namespace = "urn:oasis:names:tc:SAML:2.0:assertion", IsNullable = false)]
    public class NameId
    {
        /// <summary>
        /// Gets or sets the identifier (the element's text).
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }
}
