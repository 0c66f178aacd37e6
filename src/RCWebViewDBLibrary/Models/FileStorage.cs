namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    /// <summary>
    /// An image kept in the database for a site (watermarks, report logos), of one upload type.
    /// </summary>
    [Table(Name = "FileStorage")]
    public partial class FileStorage
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column(CanBeNull = false)]
        public string Filename { get; set; }

        [Column]
        public int SiteId { get; set; }

        /// <summary>
        /// The <see cref="FileUploads.UploadType"/> of the file.
        /// </summary>
        [Column]
        public int UploadType { get; set; }

        [Column]
        public string ContentType { get; set; }

        [Column(CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public Binary Data { get; set; }
    }
}
