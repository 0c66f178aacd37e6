// Stand-in for the SAML2 NuGet package (SAML2.dll), which is not served here: its XmlSerializer
// classes of the SAML 2.0 assertion schema (namespace urn:oasis:names:tc:SAML:2.0:assertion),
// with only the members that SAMLController and SAMLManager use. Elements and attributes not
// listed here are skipped when a document is read.

using System;
using System.Xml.Serialization;

namespace SAML2.Schema.Core
{
    /// <summary>
    /// A condition of an assertion: it holds only for the audiences listed.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:assertion")]
    [XmlRoot("AudienceRestriction", Namespace = "urn:oasis:names:tc:SAML:2.0:assertion", IsNullable = false)]
    public class AudienceRestriction
    {
        /// <summary>
        /// Gets or sets the audiences (entity ids, as text); null when there are none.
        /// </summary>
        [XmlElement("Audience")]
        public string[] Audience { get; set; }
    }
}
