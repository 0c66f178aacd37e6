namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// The certificate a site signs its audit log entries and exported workbooks with (its private
    /// key is in the machine's LocalMachine\My store); site 0 is the Admin site.
    /// </summary>
    [Table(Name = "SiteCertificate")]
    public partial class SiteCertificate
    {
        [Column(IsPrimaryKey = true)]
        public int SiteId { get; set; }

        [Column(CanBeNull = false)]
        public string Thumbprint { get; set; }
    }
}
