namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// Maps an attribute that a site's SAML identity provider sends onto a field of the site's
    /// user records, so that a SAML sign-in can create and update the user.
    /// </summary>
    [Table(Name = "SAMLAttributeMap")]
    public partial class SAMLAttributeMap
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int SiteId { get; set; }

        /// <summary>
        /// The name of the attribute in the SAML assertion.
        /// </summary>
        [Column(CanBeNull = false)]
        public string SAMLAttribute { get; set; }

        /// <summary>
        /// The field of the user JSON (LegacyDataAccessor.GetUserJSON) the attribute sets, such
        /// as "systemsAssigned" or "navTree".
        /// </summary>
        [Column(CanBeNull = false)]
        public string WebViewAttribute { get; set; }
    }
}
