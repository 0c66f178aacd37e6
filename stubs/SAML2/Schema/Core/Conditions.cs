// Stand-in for the SAML2 NuGet package (SAML2.dll), which is not served here: its XmlSerializer
// classes of the SAML 2.0 assertion schema (namespace urn:oasis:names:tc:SAML:2.0:assertion),
// with only the members that SAMLController and SAMLManager use. Elements and attributes not
// listed here are skipped when a document is read.

using System;
using System.Globalization;
using System.Xml.Serialization;

namespace SAML2.Schema.Core
{
    /// <summary>
    /// The conditions of an assertion: the time window in which it holds and the audiences it is
    /// meant for.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:oasis:names:tc:SAML:2.0:assertion")]
    [XmlRoot("Conditions", Namespace = "urn:oasis:names:tc:SAML:2.0:assertion", IsNullable = false)]
    public class Conditions
    {
        /// <summary>
        /// Gets or sets the earliest time (UTC) at which the assertion holds; null when not given.
        /// </summary>
        [XmlIgnore]
        public DateTime? NotBefore { get; set; }

        /// <summary>
        /// Gets or sets the time (UTC) from which the assertion no longer holds; null when not
        /// given.
        /// </summary>
        [XmlIgnore]
        public DateTime? NotOnOrAfter { get; set; }

        /// <summary>
        /// Gets or sets the audience restrictions; null when there are none.
        /// </summary>
        [XmlElement("AudienceRestriction")]
        public AudienceRestriction[] AudienceRestrictions { get; set; }

        /// <summary>
        /// Gets or sets <see cref="NotBefore"/> as written in the document (xs:dateTime).
        /// </summary>
        [XmlAttribute("NotBefore")]
        public string NotBeforeString
        {
            get { return Conditions.ToUtcString(this.NotBefore); }
            set { this.NotBefore = Conditions.FromUtcString(value); }
        }

        /// <summary>
        /// Gets or sets <see cref="NotOnOrAfter"/> as written in the document (xs:dateTime).
        /// </summary>
        [XmlAttribute("NotOnOrAfter")]
        public string NotOnOrAfterString
        {
            get { return Conditions.ToUtcString(this.NotOnOrAfter); }
            set { this.NotOnOrAfter = Conditions.FromUtcString(value); }
        }

        private static string ToUtcString(DateTime? time)
        {
            return time.HasValue ? time.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) : null;
        }

        private static DateTime? FromUtcString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }
    }
}
