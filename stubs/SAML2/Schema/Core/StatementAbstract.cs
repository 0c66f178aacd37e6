// Stand-in for the SAML2 NuGet package (SAML2.dll), which is not served here: its XmlSerializer
// classes of the SAML 2.0 assertion schema (namespace urn:oasis:names:tc:SAML:2.0:assertion),
// with only the members that SAMLController and SAMLManager use. Elements and attributes not
// listed here are skipped when a document is read.

using System;
using System.Xml.Serialization;

namespace SAML2.Schema.Core
{
    /// <summary>
    /// The base of the statements of an assertion.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(AttributeStatement))]
    [XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:assertion")]
    public abstract class StatementAbstract
    {
    }
}
