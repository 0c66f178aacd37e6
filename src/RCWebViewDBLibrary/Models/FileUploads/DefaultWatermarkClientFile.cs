namespace RCWebViewDBLibrary.Models.FileUploads
{
    /// <summary>
    /// The built-in watermark, which is no stored file: id 0, and no content (the client shows its
    /// own default image).
    /// </summary>
    public class DefaultWatermarkClientFile : ClientFile
    {
        public DefaultWatermarkClientFile()
        {
            this.Id = 0;
            this.Name = "Default";
        }
    }
}
