namespace RCWebViewDBLibrary.Models
{
    using System.Data.Linq.Mapping;

    /// <summary>
    /// One task of an asynchronous operation that the browser polls by its process id.
    /// </summary>
    [Table(Name = "AsyncStatus")]
    public partial class AsyncStatus
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int TaskId { get; set; }

        [Column(CanBeNull = false)]
        public string ProcessId { get; set; }

        /// <summary>
        /// What the task works on, as the operation gave it.
        /// </summary>
        [Column]
        public string Data { get; set; }

        /// <summary>
        /// The task's result; null while it runs.
        /// </summary>
        [Column]
        public string Result { get; set; }

        [Column]
        public bool Aborted { get; set; }

        [Column]
        public string Reason { get; set; }
    }
}
