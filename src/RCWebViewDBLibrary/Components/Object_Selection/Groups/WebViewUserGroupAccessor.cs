namespace RCWebViewDBLibrary.Components.Object_Selection.Groups
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The groups of a system that users land on (their home groups), as descriptors: the
    /// system's descriptor of the group, or one made of the mnemonic when it has none.
    /// </summary>
    public class WebViewUserGroupAccessor
    {
        public WebViewUserGroupAccessor(IDatabaseAccessor databaseAccessor, int systemId)
        {
            this.DatabaseAccessor = databaseAccessor;
            this.SystemId = systemId;
        }

        /// <summary>
        /// Gets the groups.
        /// </summary>
        public IEnumerable<Descriptor> UserGroups
        {
            get
            {
                var mnemonics = this.GroupMnemonics().Where(mnemonic => !string.IsNullOrEmpty(mnemonic)).Distinct().ToList();
                var descriptors = this.DatabaseAccessor.GetTable<Descriptor>().Where(descriptor => descriptor.SystemId == this.SystemId && mnemonics.Contains(descriptor.Mne)).ToList();
                return mnemonics.Select(mnemonic => descriptors.FirstOrDefault(descriptor => descriptor.Mne == mnemonic) ?? new Descriptor { SystemId = this.SystemId, Mne = mnemonic, Name = mnemonic });
            }
        }

        protected IDatabaseAccessor DatabaseAccessor { get; }

        protected int SystemId { get; }

        /// <summary>
        /// The mnemonics of the groups users land on in the system.
        /// </summary>
        protected virtual IEnumerable<string> GroupMnemonics()
        {
            return this.DatabaseAccessor.GetTable<UserSettings>().Where(settings => settings.SystemRedirect == this.SystemId).Select(settings => settings.GroupRedirect).ToList();
        }
    }
}
