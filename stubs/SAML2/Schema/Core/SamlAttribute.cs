// Stand-in for the SAML2 NuGet package (SAML2.dll), which is not served here: its XmlSerializer
// classes of the SAML 2.0 assertion schema (namespace urn:oasis:names:tc:SAML:2.0:assertion),
// with only the members that SAMLController and SAMLManager use. Elements and attributes not
// listed here are skipped when a document is read.

using System;
using System.Xml.Serialization;

namespace SAML2.Schema.Core
{
    /// <summary>
    /// An attribute of the subject: a name with one or more values.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:assertion")]
    [XmlRoot("Attribute", Namespace = "urn:oasis:names:tc:SAML:2.0:assertion", IsNullable = false)]
    public class SamlAttribute
    {
        /// <summary>
        /// Gets or sets the name of the attribute.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the values of the attribute, as text.
        /// </summary>
        [XmlElement("AttributeValue", IsNullable = true)]
        public string[] AttributeValue { get; set; }
    }
}
