namespace RCWebViewDBLibrary.Models.FileInfo
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Torrinor.BusinessDomains.Systems;

    /// <summary>
    /// Builds a system's fileinfo.xml, by which the viewer learns which of its files changed:
    /// <c>&lt;FileInfo&gt;&lt;File Name="..." LastModified="..."/&gt;...&lt;/FileInfo&gt;</c>, one entry per
    /// file of the job directory (job.json with the time of the job file it is built from), per
    /// picture under "pic/", and links.json with the time of the user's navigation tree. Times are
    /// UTC, ISO 8601.
    /// </summary>
    public class FileInfoBuilder
    {
        private const string LinksJSON = "links.json";

        private readonly XDocument document;

        /// <summary>
        /// Lists the files of the system's job directory and picture folder as they are now.
        /// </summary>
        /// <param name="systemJobConfiguration">
        /// The job configuration of the system.
        /// </param>
        /// <param name="siteId">
        /// The system's site (its files are all in the system's folders).
        /// </param>
        public FileInfoBuilder(ISystemJobConfiguration systemJobConfiguration, int siteId)
        {
            this.document = new XDocument(new XElement("FileInfo"));
            string jobDirectory = systemJobConfiguration.JobDirectory;
            if (!string.IsNullOrEmpty(jobDirectory) && Directory.Exists(jobDirectory))
            {
                foreach (string file in Directory.GetFiles(jobDirectory))
                {
                    this.Add(Path.GetFileName(file), File.GetLastWriteTimeUtc(file));
                }

                if (File.Exists(systemJobConfiguration.JobFilePath))
                {
                    this.Add("job.json", File.GetLastWriteTimeUtc(systemJobConfiguration.JobFilePath));
                }
            }

            string picFolder = systemJobConfiguration.PicFolder;
            if (!string.IsNullOrEmpty(picFolder) && Directory.Exists(picFolder))
            {
                foreach (string file in Directory.GetFiles(picFolder, "*", SearchOption.AllDirectories).OrderBy(file => file, StringComparer.Ordinal))
                {
                    this.Add("pic/" + file.Substring(picFolder.Length).Replace('\\', '/'), File.GetLastWriteTimeUtc(file));
                }
            }
        }

        /// <summary>
        /// Reads a fileinfo.xml built before (the cached one).
        /// </summary>
        /// <param name="fileInfoXml">
        /// The XML.
        /// </param>
        public FileInfoBuilder(string fileInfoXml)
        {
            this.document = XDocument.Parse(fileInfoXml);
        }

        /// <summary>
        /// The fileinfo.xml of the system's files as they are now.
        /// </summary>
        /// <param name="navigationTreeLastModified">
        /// When the user's navigation tree (links.json) last changed.
        /// </param>
        public string BuildFileInfoXml(DateTime navigationTreeLastModified)
        {
            return this.GetFileInfoXml(navigationTreeLastModified);
        }

        /// <summary>
        /// The fileinfo.xml with links.json given the time of the user's navigation tree.
        /// </summary>
        /// <param name="navigationTreeLastModified">
        /// When the user's navigation tree (links.json) last changed.
        /// </param>
        public string GetFileInfoXml(DateTime navigationTreeLastModified)
        {
            this.document.Root.Elements("File").Where(file => (string)file.Attribute("Name") == FileInfoBuilder.LinksJSON).Remove();
            this.Add(FileInfoBuilder.LinksJSON, navigationTreeLastModified);
            return this.document.ToString();
        }

        private void Add(string name, DateTime lastModified)
        {
            this.document.Root.Add(new XElement(
                "File",
                new XAttribute("Name", name),
                new XAttribute("LastModified", lastModified.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture))));
        }
    }
}
