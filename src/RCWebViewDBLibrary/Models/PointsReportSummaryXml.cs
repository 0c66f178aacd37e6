namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using RCWebViewDBLibrary.Models.PointReport.Exceptions;
    using static RCWebViewDBLibrary.Models.PointReports;
    using RCWebViewDBLibrary.Models.PointsReport;
    using Torrinor.BusinessDomains.Users.Permissions;

    /// <summary>
    /// The summary of a system's points reports in the job's reports folder
    /// (PointsReports.xml): &lt;Report Mnemonic="PRP1" Name="..." Security="0"
    /// LastModified="..."/&gt; per report; each report's points are in its own file
    /// (<see cref="PointsReportXml"/>). Changes are written at once.
    /// </summary>
    public class PointsReportSummaryXml
    {
        /// <summary>
        /// The name of the summary file.
        /// </summary>
        public const string SummaryFileName = "PointsReports.xml";

        private readonly string folder;

        private readonly string file;

        private readonly XDocument document;

        /// <summary>
        /// Initializes a new instance of the <see cref="PointsReportSummaryXml"/> class.
        /// </summary>
        /// <param name="pointReportsFolder">The job's reports folder.</param>
        /// <param name="createFile">Whether a missing summary is started empty.</param>
        /// <exception cref="SummaryFileMissingException">There is no summary and none is started.</exception>
        public PointsReportSummaryXml(string pointReportsFolder, bool createFile)
        {
            this.folder = pointReportsFolder;
            this.file = Path.Combine(pointReportsFolder, PointsReportSummaryXml.SummaryFileName);
            if (!File.Exists(this.file) && !createFile)
            {
                throw new SummaryFileMissingException(this.file);
            }

            this.document = File.Exists(this.file) ? XDocument.Load(this.file) : new XDocument(new XElement("PointsReports"));
        }

        private IEnumerable<XElement> Reports => this.document.Root.Elements("Report").Where(report => !((bool?)report.Attribute("Deleted") ?? false));

        /// <summary>
        /// Adds an empty report.
        /// </summary>
        /// <exception cref="PointReportSummaryException">A report with the mnemonic exists (515).</exception>
        public void AddNewPointReport(string name, string mne)
        {
            if (this.Find(mne) != null)
            {
                throw new PointReportSummaryException(515, "A report with the mnemonic exists: " + mne);
            }

            this.document.Root.Add(new XElement("Report", new XAttribute("Mnemonic", mne), new XAttribute("Name", name), new XAttribute("Security", 0), new XAttribute("LastModified", DateTime.UtcNow)));
            this.Save();
        }

        /// <summary>
        /// The report with the mnemonic, or null.
        /// </summary>
        public PointReportWorksheetEntry GetReportByMnemonic(string mne)
        {
            XElement report = this.Find(mne);
            return report == null ? null : this.Entry(report);
        }

        /// <summary>
        /// The reports.
        /// </summary>
        public ConcurrentBag<PointReportWorksheetEntry> GetSummaryData()
        {
            return new ConcurrentBag<PointReportWorksheetEntry>(this.document.Root.Elements("Report").Select(this.Entry));
        }

        /// <summary>
        /// The points of the report with the mnemonic, with their objects' names.
        /// </summary>
        public List<PRPoint> GetPoints(int systemId, string mne)
        {
            var descriptors = new DescriptorsAccess(systemId);
            using (var report = new PointsReportXml(this.folder, (string)this.Find(mne)?.Attribute("Name") ?? string.Empty))
            {
                List<PRPoint> points = report.GetPoints();
                points.ForEach(point => point.Name = descriptors.GetDescriptor(point.Mne));
                return points;
            }
        }

        /// <summary>
        /// Marks the report with the mnemonic changed now.
        /// </summary>
        public void UpdateLastModified(string mne)
        {
            this.Find(mne)?.SetAttributeValue("LastModified", DateTime.UtcNow);
            this.Save();
        }

        /// <summary>
        /// Whether the user may reach every existing report of the mnemonics (their access level).
        /// </summary>
        public bool CheckSecurity(IEnumerable<string> mnes, IUserPermissions userPermissions)
        {
            return mnes.Select(this.Find).Where(report => report != null).All(report => userPermissions.CanAccessSecurityLevel((int)report.Attribute("Security")));
        }

        /// <summary>
        /// Whether a report of the mnemonics does not exist; the first such is given.
        /// </summary>
        public bool HasMissingReport(IEnumerable<string> mnes, out string missingReportMne)
        {
            missingReportMne = mnes.FirstOrDefault(mne => this.Find(mne) == null);
            return missingReportMne != null;
        }

        /// <summary>
        /// Deletes the reports with the mnemonics and their files.
        /// </summary>
        public void DeleteReports(IEnumerable<string> mnes)
        {
            foreach (XElement report in mnes.Select(this.Find).Where(report => report != null).ToList())
            {
                File.Delete(PointsReportXml.FileOf(this.folder, (string)report.Attribute("Name")));
                report.Remove();
            }

            this.Save();
        }

        /// <summary>
        /// Renames the reports and sets their access levels; a renamed report's file is renamed.
        /// </summary>
        public void UpdateReports(IEnumerable<PointReportWorksheetEntry> reports)
        {
            foreach (PointReportWorksheetEntry entry in reports)
            {
                XElement report = this.Find(entry.Mnemonic);
                string oldFile = PointsReportXml.FileOf(this.folder, (string)report.Attribute("Name"));
                string newFile = PointsReportXml.FileOf(this.folder, entry.Name);
                if (File.Exists(oldFile) && !string.Equals(oldFile, newFile, StringComparison.Ordinal))
                {
                    File.Move(oldFile, newFile);
                }

                report.SetAttributeValue("Name", entry.Name);
                report.SetAttributeValue("Security", entry.Security);
            }

            this.Save();
        }

        private XElement Find(string mne)
        {
            return this.Reports.FirstOrDefault(report => string.Equals((string)report.Attribute("Mnemonic"), mne, StringComparison.OrdinalIgnoreCase));
        }

        private PointReportWorksheetEntry Entry(XElement report)
        {
            string name = (string)report.Attribute("Name");
            using (var points = new PointsReportXml(this.folder, name))
            {
                return new PointReportWorksheetEntry
                {
                    Mnemonic = (string)report.Attribute("Mnemonic"),
                    Name = name,
                    Security = (int?)report.Attribute("Security") ?? 0,
                    LastModified = (DateTime?)report.Attribute("LastModified") ?? DateTime.MinValue,
                    IsDeleted = (bool?)report.Attribute("Deleted") ?? false,
                    PointCount = points.GetPoints().Count
                };
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(this.folder);
            this.document.Save(this.file);
        }
    }
}
