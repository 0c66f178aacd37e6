namespace Torrinor.BusinessDomains.NavigationGroups.SystemData
{
    using Torrinor.BusinessDomains.LiveSystemData.Editing;

    /// <summary>
    /// Edits the live data of the objects shown by navigation-group nodes through the system data editor.
    /// </summary>
    public class LiveDataEditor : ILiveDataEditor
    {
        private readonly ISystemDataEditor systemDataEditor;

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveDataEditor"/> class.
        /// </summary>
        /// <param name="systemDataEditor">
        /// Edits the live data of systems.
        /// </param>
        public LiveDataEditor(ISystemDataEditor systemDataEditor)
        {
            this.systemDataEditor = systemDataEditor;
        }
    }
}
