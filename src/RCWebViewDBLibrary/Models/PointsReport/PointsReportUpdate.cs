namespace RCWebViewDBLibrary.Models.PointsReport
{
    using System.Collections.Generic;

    /// <summary>
    /// A change of a points report, as the browser sends it.
    /// </summary>
    public class PointsReportUpdate
    {
        /// <summary>
        /// Gets or sets the id of the report's system.
        /// </summary>
        public int SystemId { get; set; }

        /// <summary>
        /// Gets or sets the report's mnemonic.
        /// </summary>
        public string Mnemonic { get; set; }

        /// <summary>
        /// Gets or sets the report's name.
        /// </summary>
        public string ReportName { get; set; }

        /// <summary>
        /// Gets or sets the positions of the points removed.
        /// </summary>
        public int[] PointsPositions { get; set; }

        /// <summary>
        /// Gets or sets the mnemonics of the objects whose points are added.
        /// </summary>
        public string[] PointsMnemonics { get; set; }

        /// <summary>
        /// Gets or sets the points whose shown names change, each as JSON {id, displayName}.
        /// </summary>
        public string[] UpdatedPoints { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the columns shown change.
        /// </summary>
        public bool ColumnChanged { get; set; }

        /// <summary>
        /// Gets or sets whether each column is shown.
        /// </summary>
        public Dictionary<string, bool> ColumnShow { get; set; }
    }
}
