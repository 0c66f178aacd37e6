namespace RCWebViewDBLibrary.Models.FileUploads
{
    /// <summary>
    /// The kind of an image kept in the file storage (FileStorage.UploadType); each kind has its
    /// own gallery. The controllers and the uploaders name the same kinds under two names.
    /// </summary>
    public enum UploadType
    {
        /// <summary>
        /// A watermark image of a site.
        /// </summary>
        Watermark = 1,

        /// <summary>
        /// The name the watermark controller gives <see cref="Watermark"/>.
        /// </summary>
        WatermarkImages = Watermark,

        /// <summary>
        /// A logo of the after-hours (AHAC) report templates.
        /// </summary>
        AHAC = 2,

        /// <summary>
        /// The name the report logo controller gives <see cref="AHAC"/>.
        /// </summary>
        AHACReportTemplateLogo = AHAC
    }
}
