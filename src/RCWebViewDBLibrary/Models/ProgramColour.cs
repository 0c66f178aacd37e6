namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// The colours of the program (CBAS) editor, each as RGB in one number (0xRRGGBB); row 1 holds
    /// the default colours.
    /// </summary>
    [Table(Name = "ProgramColour")]
    public partial class ProgramColour
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int Normal { get; set; }

        [Column]
        public int Comments { get; set; }

        [Column]
        public int Statements { get; set; }

        [Column]
        public int Functions { get; set; }

        [Column]
        public int LineNumbers { get; set; }

        [Column]
        public int AlarmText { get; set; }

        [Column]
        public int Inputs { get; set; }

        [Column]
        public int Outputs { get; set; }

        [Column]
        public int ValuesAndArrays { get; set; }

        [Column]
        public int OtherObjects { get; set; }

        [Column]
        public int Background { get; set; }

        [Column]
        public int PresentValues { get; set; }
    }
}
