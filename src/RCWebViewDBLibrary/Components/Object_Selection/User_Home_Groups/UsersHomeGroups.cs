namespace RCWebViewDBLibrary.Components.Object_Selection.User_Home_Groups
{
    using System.Collections.Generic;
    using System.Linq;
    using RCWebViewDBLibrary.Components.Object_Selection.Groups;
    using RCWebViewDBLibrary.Components.Object_Selection.Views;
    using RCWebViewDBLibrary.Models;
    using Torrinor.BusinessDomains.Descriptors.SimpleDescriptors;

    /// <summary>
    /// The groups of a system a user can land on: its views that have their group file, and the
    /// groups users land on already, once each, sorted.
    /// </summary>
    public class UsersHomeGroups : IHomeGroupAccessor
    {
        private readonly BACnetViewAccessor viewsAccessor;

        private readonly WebViewUserGroupAccessor userGroupAccessor;

        private readonly UsersHomeGroupSorter sorter;

        public UsersHomeGroups(BACnetViewAccessor viewsAccessor, WebViewUserGroupAccessor userGroupAccessor, UsersHomeGroupSorter sorter)
        {
            this.viewsAccessor = viewsAccessor;
            this.userGroupAccessor = userGroupAccessor;
            this.sorter = sorter;
        }

        public IEnumerable<ISimpleDescriptor> HomeGroups
        {
            get
            {
                var views = this.viewsAccessor.Views.ToList();
                return this.sorter.Sort(views.Concat(this.userGroupAccessor.UserGroups.Where(group => views.All(view => view.Mne != group.Mne))));
            }
        }
    }
}
