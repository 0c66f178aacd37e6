namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// A user's preferences for the program (CBAS) editor.
    /// </summary>
    [Table(Name = "ProgramPreference")]
    public partial class ProgramPreference
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int UserId { get; set; }

        [Column]
        public int FontSize { get; set; }

        /// <summary>
        /// Bold 1, italic 2, underline 4, strike-through 8.
        /// </summary>
        [Column]
        public int FontStyleMask { get; set; }

        /// <summary>
        /// The row of ProgramColour the user's editor uses (1: the default colours).
        /// </summary>
        [Column]
        public int ColourPreferenceId { get; set; }

        [Column]
        public bool AutoComplete { get; set; }

        [Column]
        public bool SyntaxHighlighting { get; set; }
    }
}
