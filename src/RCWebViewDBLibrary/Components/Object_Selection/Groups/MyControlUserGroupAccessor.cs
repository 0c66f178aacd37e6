namespace RCWebViewDBLibrary.Components.Object_Selection.Groups
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Database_Accessors;
    using RCWebViewDBLibrary.Models;

    /// <summary>
    /// The groups of a system that users land on in myControl (the mobile app).
    /// </summary>
    public class MyControlUserGroupAccessor : WebViewUserGroupAccessor
    {
        public MyControlUserGroupAccessor(IDatabaseAccessor databaseAccessor, int systemId)
            : base(databaseAccessor, systemId)
        {
        }

        protected override IEnumerable<string> GroupMnemonics()
        {
            return this.DatabaseAccessor.GetTable<UserSettings>().Where(settings => settings.MyControlSystemRedirect == this.SystemId).Select(settings => settings.MyControlGroupRedirect).ToList();
        }
    }
}
