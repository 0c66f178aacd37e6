namespace RCWebViewDBLibrary.Database_Accessors.Watermark
{
    using System.Linq;
    using RCWebViewDBLibrary.Models;
    using RCWebViewDBLibrary.Models.FileUploads;

    /// <summary>
    /// Reads the watermark setting of a site.
    /// </summary>
    public class SiteWatermarkAccessor
    {
        private readonly IDatabaseAccessor databaseAccessor;

        private readonly int siteId;

        public SiteWatermarkAccessor(IDatabaseAccessor databaseAccessor, int siteId)
        {
            this.databaseAccessor = databaseAccessor;
            this.siteId = siteId;
        }

        /// <summary>
        /// Whether the site shows a watermark; false when there is no such site.
        /// </summary>
        public bool HasWatermarkEnabled()
        {
            return this.databaseAccessor.GetTable<Site>().Any(site => site.Id == this.siteId && site.WatermarkEnabled);
        }

        /// <summary>
        /// The site's watermark image: its stored file, or the built-in watermark when it has none.
        /// </summary>
        public ClientFile GetWatermarkClientFile()
        {
            FileStorage file = (from site in this.databaseAccessor.GetTable<Site>()
                                join stored in this.databaseAccessor.GetTable<FileStorage>() on site.WatermarkFileId equals stored.Id
                                where site.Id == this.siteId
                                select stored).FirstOrDefault();

            return file == null ? new DefaultWatermarkClientFile() : new ClientFile(file);
        }
    }
}
