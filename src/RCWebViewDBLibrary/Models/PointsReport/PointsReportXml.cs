namespace RCWebViewDBLibrary.Models.PointsReport
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The file of one points report in the job's reports folder ("{name}.xml"): the columns it
    /// shows (&lt;Show column="true|false" .../&gt;) and its points in order
    /// (&lt;Point Index="1" Mne="1001AV1" DisplayName=""/&gt;). Changes are written when it is
    /// disposed.
    /// </summary>
    public class PointsReportXml : IDisposable
    {
        private readonly string file;

        private readonly XDocument document;

        private bool changed;

        /// <summary>
        /// Initializes a new instance of the <see cref="PointsReportXml"/> class: the report's file,
        /// or a new one when it has none.
        /// </summary>
        /// <param name="pointReportsFolder">The job's reports folder.</param>
        /// <param name="reportName">The report's name.</param>
        public PointsReportXml(string pointReportsFolder, string reportName)
        {
            this.file = PointsReportXml.FileOf(pointReportsFolder, reportName);
            this.document = File.Exists(this.file) ? XDocument.Load(this.file) : new XDocument(new XElement("PointsReport", new XElement("Show")));
        }

        private XElement Show => this.document.Root.Element("Show");

        /// <summary>
        /// The file of the report.
        /// </summary>
        public static string FileOf(string pointReportsFolder, string reportName)
        {
            return Path.Combine(pointReportsFolder, reportName + ".xml");
        }

        /// <summary>
        /// Whether each column is shown, by column.
        /// </summary>
        public Dictionary<string, bool> ShowList()
        {
            return this.Show.Attributes().ToDictionary(column => column.Name.LocalName, column => (bool)column);
        }

        /// <summary>
        /// Sets whether each column is shown.
        /// </summary>
        public void UpdateShow(Dictionary<string, bool> columnShow)
        {
            this.Show.ReplaceAttributes(columnShow.Select(column => new XAttribute(column.Key, column.Value)));
            this.changed = true;
        }

        /// <summary>
        /// The report's points, in order.
        /// </summary>
        public List<PRPoint> GetPoints()
        {
            return this.document.Root.Elements("Point")
                .Select(point => new PRPoint { Index = (int)point.Attribute("Index"), Mne = (string)point.Attribute("Mne"), DisplayName = (string)point.Attribute("DisplayName") ?? string.Empty })
                .ToList();
        }

        /// <summary>
        /// Adds points of the objects with the mnemonics at the end.
        /// </summary>
        public void AddPoints(IEnumerable<string> mnemonics)
        {
            foreach (string mnemonic in mnemonics)
            {
                this.document.Root.Add(new XElement("Point", new XAttribute("Index", this.document.Root.Elements("Point").Count() + 1), new XAttribute("Mne", mnemonic), new XAttribute("DisplayName", string.Empty)));
            }

            this.changed = true;
        }

        /// <summary>
        /// Removes the points at the positions; the points after them move up.
        /// </summary>
        public void DeletePoints(IEnumerable<int> positions)
        {
            var removed = new HashSet<int>(positions);
            this.document.Root.Elements("Point").Where(point => removed.Contains((int)point.Attribute("Index"))).Remove();
            int index = 1;
            foreach (XElement point in this.document.Root.Elements("Point"))
            {
                point.SetAttributeValue("Index", index++);
            }

            this.changed = true;
        }

        /// <summary>
        /// Sets the names the report shows for the points (each {id: position, displayName}).
        /// </summary>
        public void UpdatePointsDisplayNames(JArray points)
        {
            foreach (JToken point in points)
            {
                XElement element = this.document.Root.Elements("Point").FirstOrDefault(candidate => (int)candidate.Attribute("Index") == (int)point["id"]);
                element?.SetAttributeValue("DisplayName", (string)point["displayName"] ?? string.Empty);
            }

            this.changed = true;
        }

        /// <summary>
        /// Writes the changes to the report's file.
        /// </summary>
        public void Dispose()
        {
            if (this.changed)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(this.file));
                this.document.Save(this.file);
            }
        }
    }
}
