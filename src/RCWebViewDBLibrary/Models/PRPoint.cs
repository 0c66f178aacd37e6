namespace RCWebViewDBLibrary.Models
{
    /// <summary>
    /// A point of a points report, as the report's file lists it.
    /// </summary>
    public class PRPoint
    {
        /// <summary>
        /// Gets or sets the point's position in the report (from 1).
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the mnemonic of the point's object.
        /// </summary>
        public string Mne { get; set; }

        /// <summary>
        /// Gets or sets the object's name (its descriptor).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name the report shows for the point; empty for the object's name.
        /// </summary>
        public string DisplayName { get; set; }
    }
}
