namespace RCWebViewDBLibrary.Database_Accessors.AHAC
{
    using System.Linq;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// Takes a stored logo off the after-hours report templates that show it.
    /// </summary>
    public class AHACReportLogoClearer
    {
        private readonly IDatabaseAccessor databaseAccessor;

        private readonly int fileId;

        public AHACReportLogoClearer(IDatabaseAccessor databaseAccessor, int fileId)
        {
            this.databaseAccessor = databaseAccessor;
            this.fileId = fileId;
        }

        /// <summary>
        /// The templates showing the logo have no logo.
        /// </summary>
        public void ClearImageFromReports()
        {
            foreach (AHACReportTemplate template in this.databaseAccessor.GetTable<AHACReportTemplate>().Where(template => template.LogoFileId == this.fileId))
            {
                template.LogoFileId = null;
            }

            this.databaseAccessor.SubmitChanges();
        }
    }
}
