namespace RCWebViewDBLibrary.Database_Accessors.Watermark
{
    using System.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Takes a stored watermark image off the sites that show it.
    /// </summary>
    public class SiteWatermarkClearer
    {
        private readonly IDatabaseAccessor databaseAccessor;

        private readonly int fileId;

        public SiteWatermarkClearer(IDatabaseAccessor databaseAccessor, int fileId)
        {
            this.databaseAccessor = databaseAccessor;
            this.fileId = fileId;
        }

        /// <summary>
        /// The sites showing the image show the built-in watermark instead.
        /// </summary>
        public void ClearImage()
        {
            foreach (Site site in this.databaseAccessor.GetTable<Site>().Where(site => site.WatermarkFileId == this.fileId))
            {
                site.WatermarkFileId = null;
            }

            this.databaseAccessor.SubmitChanges();
        }
    }
}
