// Stand-in for the SAML2 NuGet package (SAML2.dll), which is not served here: its XmlSerializer
// classes of the SAML 2.0 assertion schema (namespace urn:oasis:names:tc:SAML:2.0:assertion),
// with only the members that SAMLController and SAMLManager use. Elements and attributes not
// listed here are skipped when a document is read.

using System;
using System.Xml.Serialization;

namespace SAML2.Schema.Core
{
    /// <summary>
    /// The subject of an assertion.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:assertion")]
    [XmlRoot("Subject", Namespace = "urn:oasis:names:tc:SAML:2.0:assertion", IsNullable = false)]
    public class Subject
    {
        /// <summary>
        /// Gets or sets the identifiers of the subject (its NameID elements, as
        /// <see cref="NameId"/>); null when it has none.
        /// </summary>
        [XmlElement("NameID", typeof(NameId))]
        public object[] Items { get; set; }

        /// <summary>
        /// Gets or sets how the subject is confirmed (its SubjectConfirmation elements); null when
        /// it has none.
        /// </summary>
        [XmlElement("SubjectConfirmation")]
        public SubjectConfirmation[] SubjectConfirmations { get; set; }
    }
}
