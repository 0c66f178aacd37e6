namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A file uploaded for a site. The file is kept under the application's Uploads folder by its
    /// encoded name; the name it was uploaded with is kept for display and look-up.
    /// </summary>
    [Table(Name = "UploadedFile")]
    public partial class UploadedFile
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int SiteId { get; set; }

        /// <summary>
        /// The name the file was uploaded with.
        /// </summary>
        [Column(CanBeNull = false)]
        public string FileName { get; set; }

        /// <summary>
        /// The name of the stored file under the Uploads folder.
        /// </summary>
        [Column(CanBeNull = false)]
        public string EncodedFileName { get; set; }
    }
}
