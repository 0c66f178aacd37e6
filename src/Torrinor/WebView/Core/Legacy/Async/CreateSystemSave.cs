namespace Torrinor.WebView.Core.Legacy.Async
{
    /// <summary>
    /// One task of an asynchronous operation: the data it works on, and the id of its task-status
    /// row once <see cref="LegacyDataAccessor.CreateAsynStatus"/> has created it.
    /// </summary>
    public class CreateSystemSave
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateSystemSave"/> class.
        /// </summary>
        /// <param name="dataToSave">
        /// The data the task works on.
        /// </param>
        public CreateSystemSave(string dataToSave)
        {
            this.DataToSave = dataToSave;
        }

        /// <summary>
        /// The data the task works on.
        /// </summary>
        public string DataToSave { get; set; }

        /// <summary>
        /// The id of the task's status row.
        /// </summary>
        public int TaskId { get; set; }
    }
}
