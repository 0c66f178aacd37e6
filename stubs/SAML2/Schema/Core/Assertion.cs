// Stand-in for the SAML2 NuGet package (SAML2.dll), which is not served here: its XmlSerializer
// classes of the SAML 2.0 assertion schema (namespace urn:oasis:names:tc:SAML:2.0:assertion),
// with only the members that SAMLController and SAMLManager use. Elements and attributes not
// listed here are skipped when a document is read.

using System;
using System.Xml.Serialization;

namespace SAML2.Schema.Core
{
    /// <summary>
    /// An assertion of the identity provider about a subject.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:assertion")]
    [XmlRoot("Assertion", Namespace = "urn:oasis:names:tc:SAML:2.0:assertion", IsNullable = false)]
    public class Assertion
    {
        /// <summary>
        /// Gets or sets the subject the assertion is about.
        /// </summary>
        [XmlElement("Subject")]
        public Subject Subject { get; set; }

        /// <summary>
        /// Gets or sets the conditions under which the assertion holds.
        /// </summary>
        [XmlElement("Conditions")]
        public Conditions Conditions { get; set; }

        /// <summary>
        /// Gets or sets the statements of the assertion (its attribute statements); null when it
        /// has none.
        /// </summary>
        [XmlElement("AttributeStatement", typeof(AttributeStatement))]
        public StatementAbstract[] Items { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the assertion.
        /// </summary>
        [XmlAttribute("ID")]
        public string Id { get; set; }
    }
}
