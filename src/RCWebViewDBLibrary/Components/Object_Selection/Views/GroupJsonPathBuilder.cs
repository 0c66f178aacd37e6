namespace RCWebViewDBLibrary.Components.Object_Selection.Views
{
    using System.IO;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Systems;

    /// <summary>
    /// Where the group files of a system are: the "groups" folder of its job, one
    /// "{mnemonic}.json" file per group (equipment views in it, myControl views in its "myControl"
    /// folder).
    /// </summary>
    public class GroupJsonPathBuilder
    {
        public GroupJsonPathBuilder(IDatabaseAccessor databaseAccessor, int systemId)
        {
            string imagesPath = databaseAccessor.GetTable<Systems>().Where(system => system.Id == systemId).Select(system => system.ImagesPath).FirstOrDefault();
            this.GroupJsonDirectoryRoot = Path.Combine(new SystemJobConfiguration(imagesPath).JobDirectory, "groups");
        }

        /// <summary>
        /// Gets the folder of the system's group files.
        /// </summary>
        public string GroupJsonDirectoryRoot { get; }
    }
}
