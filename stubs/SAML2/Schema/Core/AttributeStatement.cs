// Stand-in for the SAML2 NuGet package (SAML2.dll), which is not served here: its XmlSerializer
// classes of the SAML 2.0 assertion schema (namespace urn:oasis:names:tc:SAML:2.0:assertion),
// with only the members that SAMLController and SAMLManager use. Elements and attributes not
// listed here are skipped when a document is read.

using System;
using System.Xml.Serialization;

namespace SAML2.Schema.Core
{
    /// <summary>
    /// A statement of attributes of the subject.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:assertion")]
    [XmlRoot("AttributeStatement", Namespace = "urn:oasis:names:tc:SAML:2.0:assertion", IsNullable = false)]
    public class AttributeStatement : StatementAbstract
    {
        /// <summary>
        /// Gets or sets the attributes (as <see cref="SamlAttribute"/>); null when there are none.
        /// </summary>
        [XmlElement("Attribute", typeof(SamlAttribute))]
        public object[] Items { get; set; }
    }
}
